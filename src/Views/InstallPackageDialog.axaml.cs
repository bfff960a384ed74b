/*
 * Closes this dialog when an InstallPackageResponseMessage arrives, returning the message's
 * Version as the dialog result.
 */
using Avalonia;
using Avalonia.Controls;
using CrossLangDevStudio.Messages;
using CommunityToolkit.Mvvm.Messaging;

namespace CrossLangDevStudio.Views;

public partial class InstallPackageDialog : Window
{
    public InstallPackageDialog()
    {
        InitializeComponent();

        // In the designer previewer, the shared messenger registration is skipped.
        if (Design.IsDesignMode)
            return;

        // Registration is weak and keyed by message type, so every open dialog closes on any
        // response.
        WeakReferenceMessenger.Default.Register<InstallPackageDialog, InstallPackageResponseMessage>(
            this, (w, m) => w.Close(m.Version));
    }
}
