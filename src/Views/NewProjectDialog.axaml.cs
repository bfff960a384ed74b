/*
 * A dialog window that closes itself when a close message arrives, handing the message's path back
 * as its dialog result.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Messaging;
using CrossLangDevStudio.Messages;

namespace CrossLangDevStudio.Views;

public partial class NewProjectDialog : Window
{
    public NewProjectDialog()
    {
        InitializeComponent();
        // Register with the messenger only at runtime, not in the designer preview.
        if (Design.IsDesignMode)
        {
            return;
        }
        WeakReferenceMessenger.Default.Register<NewProjectDialog, NewProjectCloseMessage>(this, (w, m) =>
        {
            // w is this dialog, passed back by the messenger.
            w.Close(m.Path);
        });

    }
}
