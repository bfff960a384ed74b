using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CrossLangDevStudio.Views;

public partial class WelcomeView : UserControl
{
    /// <summary>
    /// Code-behind for the start page; its bindings resolve against WelcomeViewModel.
    /// </summary>
    public WelcomeView()
    {
        InitializeComponent();
    }
}
