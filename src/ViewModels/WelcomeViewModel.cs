/*
 * Drives the welcome screen by listing recent projects from CrossLangShell and passing new and
 * open requests on to the main window view model. Each RecentProject keeps a path together with
 * the main view model's LoadProject callback, which its click command calls with that path.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CrossLangDevStudio.Models;
using System.Collections.ObjectModel;

namespace CrossLangDevStudio.ViewModels;

public partial class WelcomeViewModel : ViewModelBase
{
    public MainWindowViewModel Main { get; }
    public ObservableCollection<RecentProject> RecentProjects { get; set; } = [];

    public WelcomeViewModel(MainWindowViewModel main)
    {
        this.Main = main;
        var recentProjects = CrossLangShell.GetRecentProjects();
        foreach (var project in recentProjects)
        {
            RecentProjects.Add(new(project, Main.LoadProject));
        }
    }

    [RelayCommand]
    private async Task NewProjectAsync()
    {
        await Main.NewProjectAsync();
    }

    [RelayCommand]
    private async Task OpenProjectAsync()
    {
        await Main.OpenProjectAsync();
    }

}

public partial class RecentProject : ObservableObject
{
    public string ProjectPath { get; set; }
    Action<string> onClick;
    public RecentProject(string path, Action<string> onProjectClicked)
    {
        this.onClick = onProjectClicked;
        this.ProjectPath = path;
    }
    private string GetDir()
    {
        string path = ProjectPath;
        string userProfileDir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        if (path.StartsWith(userProfileDir))
        {
            // Example: with profile /home/u, /home/u/proj becomes ~/proj; Replace swaps every
            // occurrence, not only the leading one.
            path = path.Replace(userProfileDir, "~");
        }
        return path;
    }
    /// <summary>
    /// Shows the last path segment, then the shortened full path in parentheses, e.g. "proj
    /// (~/proj)".
    /// </summary>
    public string Name => Path.GetFileName(ProjectPath) + " (" + GetDir() + ")";
    [RelayCommand]
    private void Click()
    {
        onClick(ProjectPath);
    }
}
