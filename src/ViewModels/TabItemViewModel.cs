/*
 * A tab's header and body; Save forwards only to bodies that implement ISavable and otherwise does
 * nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace CrossLangDevStudio.ViewModels;

public partial class TabItemViewModel : ObservableObject
{
    [ObservableProperty]
    private string _header = "";
    public ViewModelBase? Body { get; set; }

    public override string ToString() => Header;
    public void Save()
    {
        if (Body is ISavable s)
        {
            s.Save();
        }
    }
}
