using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using CrossLangDevStudio.ViewModels;
using CrossLangDevStudio.Views;
using System;
using System.Linq;

namespace CrossLangDevStudio
{
    /// <summary>
    /// Application root. Loads the markup resources, then builds the main window only under a
    /// classic desktop lifetime.
    /// </summary>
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
                // Runs before the window and its view model are created, so no binding ever sees
                // the data-annotation validator.
                this.DisableAvaloniaDataAnnotationValidation();
                desktop.MainWindow = new MainWindow()
                {
                    DataContext = new MainWindowViewModel(desktop.Args ?? Array.Empty<string>())
                };
            }

            base.OnFrameworkInitializationCompleted();
        }

        private void DisableAvaloniaDataAnnotationValidation()
        {
            // Copied to an array first, because removing from the collection while enumerating it
            // would invalidate the enumeration.
            DataAnnotationsValidationPlugin[] pluginsToRemove = BindingPlugins.DataValidators
                .OfType<DataAnnotationsValidationPlugin>().ToArray();

            foreach (DataAnnotationsValidationPlugin plugin in pluginsToRemove)
            {
                BindingPlugins.DataValidators.Remove(plugin);
            }
        }
    }
}
