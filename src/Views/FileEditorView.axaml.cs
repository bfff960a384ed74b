/*
 * Shows the text editor owned by a FileEditorViewModel: on load the view replaces its own content
 * with that editor, and on unload it detaches it again.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using CrossLangDevStudio.ViewModels;

namespace CrossLangDevStudio.Views;

public partial class FileEditorView : UserControl
{
    public FileEditorView()
    {
        InitializeComponent();

        // 在 Loaded 事件中获取 TextEditor
        Loaded += (sender, e) =>
        {
            // If DataContext is not a FileEditorViewModel when loading, the XAML-defined content
            // stays in place.
            if (DataContext is FileEditorViewModel viewModel)
            {
                // 将编辑器控件设置为内容
                Content = viewModel.TextEditor;
            }
        };

        // 在 Unloaded 事件中清理
        Unloaded += (sender, e) =>
        {
            // Detaching matters because an Avalonia control can have only one parent, so the same
            // editor can later be hosted elsewhere.
            Content = null;
        };
    }
}
