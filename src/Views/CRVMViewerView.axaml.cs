/*
 * Code-behind for a user control whose layout is defined in XAML markup.
 */
using Avalonia.Markup.Xaml;

namespace CrossLangDevStudio.Views;

public partial class CRVMViewerView : Avalonia.Controls.UserControl
{
    public CRVMViewerView()
    {
        // Loads that markup, so child controls exist only after this call.
        this.InitializeComponent();
    }
}
