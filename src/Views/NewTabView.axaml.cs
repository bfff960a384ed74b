/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;
using CrossLangDevStudio.ViewModels;

namespace CrossLangDevStudio.Views;

public partial class NewTabView : UserControl
{
    public NewTabView()
    {
        InitializeComponent();
    }
}
