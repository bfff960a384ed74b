using Avalonia.Controls;
using Avalonia.Controls.Templates;
using CrossLangDevStudio.ViewModels;
using System;

namespace CrossLangDevStudio
{
    /// <summary>
    /// Shows a view model through the view of the same name, XViewModel through XView.
    /// </summary>
    public class ViewLocator : IDataTemplate
    {
        public Control? Build(object? param)
        {
            var name = param!.GetType().FullName!.Replace("ViewModel", "View", StringComparison.Ordinal);
            var type = Type.GetType(name);
            return type != null ? (Control)Activator.CreateInstance(type)! : new TextBlock { Text = "Not Found: " + name };
        }

        public bool Match(object? data) => data is ViewModelBase;
    }
}
