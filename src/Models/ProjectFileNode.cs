using System.Collections.ObjectModel;

namespace CrossLangDevStudio.Models;

/// <summary>
/// A node in the project file tree.
/// </summary>
public class ProjectFileNode
{
    /// <summary>
    /// The <see cref="ProjectFileNode"/>s contained in the node.
    /// </summary>
    public ObservableCollection<ProjectFileNode>? SubNodes { get; }
    /// <summary>
    /// The title of the node.
    /// </summary>
    public string Title { get; }
    /// <summary>
    /// The function to call when the node is clicked.
    /// </summary>
    public Action? Click { get; }

    /// <summary>
    /// Constructs a node that can be clicked.
    /// </summary>
    /// <param name="title">The title of the node.</param>
    /// <param name="click">The function to call when clicked.</param>
    public ProjectFileNode(string title, Action? click = null)
    {
        Title = title;
        Click = click;
    }
    /// <summary>
    /// Constructs a directory node.
    /// </summary>
    /// <param name="title">The title of the node.</param>
    /// <param name="subNodes">The <see cref="ProjectFileNode"/>s contained in the node.</param>
    public ProjectFileNode(string title, ObservableCollection<ProjectFileNode> subNodes)
    {
        Title = title;
        SubNodes = subNodes;
    }
}
