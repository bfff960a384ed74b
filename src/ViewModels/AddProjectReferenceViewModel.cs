/*
 * Keeps a project's dependency list in cross.json and an observable list of entries in step. The
 * constructor loads the saved paths into entries. Adding asks the messenger for the window's
 * storage provider, lets the user pick a folder, checks that the folder has its own cross.json and
 * is not already listed, then writes the new relative path to the file and the list. Each entry
 * keeps its parent so its Remove command can drop it from both. Every change re-reads cross.json
 * just before writing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using CrossLangDevStudio.Messages;
using CommunityToolkit.Mvvm.Messaging;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using System.Threading.Tasks;

namespace CrossLangDevStudio.ViewModels;

public partial class AddProjectReferenceViewModel : ViewModelBase
{
    public ObservableCollection<ProjectReferenceEntry> References { get; } = [];

    public AddProjectReferenceViewModel(string projectDir)
    {
        ProjectDirectory = projectDir;
        var fullPath = Path.Combine(projectDir, "cross.json");
        var json = File.ReadAllText(fullPath);
        var conf = JsonConvert.DeserializeObject<CrossLangConfig>(json) ?? new();
        foreach (var project in conf.ProjectDependencies)
            References.Add(new(this, project));
    }

    public string ProjectDirectory { get; init; }

    public void Remove(ProjectReferenceEntry projectReferenceEntry)
    {
        References.Remove(projectReferenceEntry);

        var fullPath = Path.Combine(ProjectDirectory, "cross.json");
        var json = File.ReadAllText(fullPath);
        var conf = JsonConvert.DeserializeObject<CrossLangConfig>(json) ?? new();

        // Matches the entry's stored path string as it was loaded or added.
        conf.ProjectDependencies.Remove(projectReferenceEntry.Path);
        // Null-valued properties are left out of the rewritten file.
        File.WriteAllText(fullPath, JsonConvert.SerializeObject(conf, Formatting.Indented, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore }));
    }

    [RelayCommand]
    private async Task AddProjectAsync()
    {
        // The messenger's reply supplies the window whose storage provider opens the picker.
        var sp = (await WeakReferenceMessenger.Default.Send<GetWindowMessage>()).StorageProvider;
        var result = await sp.OpenFolderPickerAsync(new FolderPickerOpenOptions() { Title = "Add Project Dependency" });
        if (result.Count == 0)
            return;
        // A folder without a local file-system path gives null or blank here, and the method
        // quietly stops.
        var path = result[0].TryGetLocalPath();
        if (string.IsNullOrWhiteSpace(path))
            return;

        // Check cross config
        var configPath = Path.Combine(path, "cross.json");
        if (!File.Exists(configPath))
        {
            await MessageBoxManager.GetMessageBoxStandard("Error", "Could not find cross.json in folder " + path, ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Error).ShowAsync();
            return;
        }
        // The file stores the relative form: project /a/app and picked /a/lib give "../lib", which
        // resolves back to /a/lib.
        var relative = Path.GetRelativePath(ProjectDirectory, path);
        var full = Path.GetFullPath(relative, ProjectDirectory);

        foreach (var prev in References)
        {
            // Stored paths are resolved against the project directory so different spellings of
            // one folder compare equal.
            var otherFull = Path.GetFullPath(prev.Path, ProjectDirectory);
            if (otherFull == full)
            {
                await MessageBoxManager.GetMessageBoxStandard("Error", "Project " + path + " already exists in your project.", ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Error).ShowAsync();
                return;
            }
        }

        // Update cross config
        var fullPath = Path.Combine(ProjectDirectory, "cross.json");
        var json = File.ReadAllText(fullPath);
        var conf = JsonConvert.DeserializeObject<CrossLangConfig>(json) ?? new();

        conf.ProjectDependencies.Add(relative);
        File.WriteAllText(fullPath, JsonConvert.SerializeObject(conf, Formatting.Indented, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore }));

        // The list gains the entry only after the file write has returned.
        References.Add(new(this, relative));
    }
}

public partial class ProjectReferenceEntry(AddProjectReferenceViewModel parent, string path) : ObservableObject
{
    private readonly AddProjectReferenceViewModel parent = parent;
    private readonly string path = path;

    public string Path => path;

    [RelayCommand]
    private void Remove()
    {
        // Goes through the parent so the file and the list change together.
        parent.Remove(this);
    }
}
