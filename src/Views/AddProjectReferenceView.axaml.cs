/*
 * Loads the view's markup; this code-behind holds no other logic.
 */
using Avalonia.Controls;

namespace CrossLangDevStudio.Views;

public partial class AddProjectReferenceView : UserControl
{
    public AddProjectReferenceView()
    {
        InitializeComponent();
    }
}
