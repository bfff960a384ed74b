using Avalonia.Controls;

namespace CrossLangDevStudio.Views;

public partial class PackageManagerView : UserControl
{
    public PackageManagerView()
    {
        InitializeComponent();
    }
}
