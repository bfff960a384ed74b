/*
 * Shared base for view models, adding nothing to ObservableObject's change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace CrossLangDevStudio.ViewModels;

public class ViewModelBase : ObservableObject
{
}
