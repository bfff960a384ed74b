/*
 * Guards closing against lost work and serves dialog requests from view models. On Closing with
 * unsaved changes, a Yes/No/Cancel prompt runs inside a nested dispatcher loop, so the handler
 * waits for the answer and can still cancel the close. Messenger handlers open the new-project,
 * install-package and publish dialogs, or hand back the window, as message replies.
 */
using Avalonia.Controls;
using System;
using System.Threading.Tasks;
using Avalonia.Interactivity;
using CrossLangDevStudio.ViewModels;
using CommunityToolkit.Mvvm.Messaging;
using CrossLangDevStudio.Messages;

namespace CrossLangDevStudio.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Yes saves everything and lets the close go on, Cancel stops it, and No closes without
    /// saving.
    /// </summary>
    private async Task CloseWindowAsync(WindowClosingEventArgs e, MainWindowViewModel vm)
    {
        var result = await MsBox.Avalonia.MessageBoxManager.GetMessageBoxStandard("Save?",
                      $"You have unsaved work do you want to save?",
                      MsBox.Avalonia.Enums.ButtonEnum.YesNoCancel, MsBox.Avalonia.Enums.Icon.Question).ShowWindowDialogAsync(this);

        if (result == MsBox.Avalonia.Enums.ButtonResult.Yes)
        {
            vm.SaveAll();
        }
        else if (result == MsBox.Avalonia.Enums.ButtonResult.Cancel)
        {
            // This takes effect only because the Closing handler is still blocked in its nested
            // loop when it runs.
            e.Cancel = true;
        }
    }

    /// <summary>
    /// File > Exit closes the window, so the unsaved-work prompt in Closing still runs.
    /// </summary>
    private void Exit_Click(object? sender, RoutedEventArgs e) => Close();

    public MainWindow()
    {
        InitializeComponent();
        // In the designer the window shows without the close guard or the messenger handlers.
        if (Avalonia.Controls.Design.IsDesignMode)
            return;

        this.Closing += (sender, e) =>
        {
            var viewModel = DataContext as MainWindowViewModel;

            if (viewModel != null && viewModel.HasUnsaved)
            {
                using var quitLock = new System.Threading.CancellationTokenSource();

                // The continuation runs on the UI context and cancels the token, which ends the
                // nested MainLoop below.
                CloseWindowAsync(e, viewModel).ContinueWith(w =>
                {              
                    // Close loop dispatcher
                    quitLock.Cancel();
                }, TaskScheduler.FromCurrentSynchronizationContext());

                    // Start a dispatcher
                    Avalonia.Threading.Dispatcher.UIThread.MainLoop(quitLock.Token);               
            }
        };




        // Each handler is held weakly against this window and replies with the dialog's task, so
        // the sender awaits the user's result.
        WeakReferenceMessenger.Default.Register<MainWindow, NewProjectMessage>(this, (w, m) =>
        {
            var dialog = new NewProjectDialog
            {
                DataContext = new NewProjectDialogViewModel()
            };
            m.Reply(dialog.ShowDialog<string>(w));
        });

        WeakReferenceMessenger.Default.Register<MainWindow, InstallPackageMessage>(this, (w, m) =>
        {
            var dialog = new InstallPackageDialog
            {
                DataContext = new InstallPackageDialogViewModel(m)
            };
            m.Reply(dialog.ShowDialog<CrossLangVersion?>(w));
        });

        WeakReferenceMessenger.Default.Register<MainWindow, GetWindowMessage>(this, (w, m) =>
        {
           m.Reply(w);
        });

        WeakReferenceMessenger.Default.Register<MainWindow, PublishMessage>(this, (w, m) =>
        {
            var dialog = new PublishDialogView
            {
                DataContext = new PublishDialogViewModel(m.Path)
            };
            m.Reply(dialog.ShowDialog(w));
        });
    }
}
