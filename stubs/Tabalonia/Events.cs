// Stand-in for the Tabalonia library's event arguments, written from how CrossLangDevStudio uses them.
namespace Tabalonia.Events;

/// <summary>
/// Passed to TabsControl.LastTabClosedAction after the last tab was closed.
/// </summary>
public class CloseLastTabEventArgs : EventArgs
{
}

/// <summary>
/// Passed to TabsControl.TabClosing before a tab is removed; setting Cancel keeps it open.
/// </summary>
public class TabClosingEventArgs(object? item) : EventArgs
{
    public object? Item { get; } = item;
    public bool Cancel { get; set; }
}
