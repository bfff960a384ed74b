/*
 * Code-behind for a dialog window that closes itself with a false result when a publish-close
 * message arrives.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Messaging;
using CrossLangDevStudio.Messages;

namespace CrossLangDevStudio.Views;

public partial class PublishDialogView : Window
{
    public PublishDialogView()
    {
        InitializeComponent();
        // The designer previewer skips messenger registration.
        if (Design.IsDesignMode)
            return;
        // Weak registration does not keep the window alive; Close(false) hands false to whoever
        // awaited ShowDialog.
        WeakReferenceMessenger.Default.Register<PublishDialogView, PublishCloseMessage>(this, (w, m) => w.Close(false));
    }
}
