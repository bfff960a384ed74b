/*
 * Boots the Avalonia application by loading its XAML markup. For a classic desktop lifetime, it
 * then creates the main window bound to a view model built from the command-line arguments.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using CrossLangDevStudio.ViewModels;
using CrossLangDevStudio.Views;
using System;
using System.Linq;

namespace CrossLangDevStudio
{
    public class App : Application
    {
        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public override void OnFrameworkInitializationCompleted()
        {
            if (this.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                // Null arguments become an empty array, so the view model never receives null.
                desktop.MainWindow = new MainWindow()
                {
                    DataContext = new MainWindowViewModel(desktop.Args ?? Array.Empty<string>())
                };
            }

            base.OnFrameworkInitializationCompleted();
        }
    }
}
