/*
 * Drives the main window: it holds the open tabs, the project file tree and the current project
 * folder, and turns menu commands into tabs or shell calls. Loading a project goes through
 * LoadProject, which sets CurrentProject, picks a recovery slot in InitRecoveryAsync and rebuilds
 * the tree in Refresh. Selecting a tree node then calls OpenFile or one of the project tab
 * openers. Most openers first look for a tab of the same kind and target and select it, else build
 * one and pass it to AddTab. A one-minute UI timer, started only after a slot is chosen, copies
 * modified project documents to the recovery folder.
 */
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using AvaloniaEdit.Document;
using AvaloniaEdit.Folding;
using AvaloniaEdit.Search;
using AvaloniaEdit.Highlighting;
using AvaloniaEdit.Indentation;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CrossLangDevStudio.Messages;
using CrossLangDevStudio.Models;
using MsBox.Avalonia;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Tabalonia.Events;

namespace CrossLangDevStudio.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Lower-case extensions that OpenFile treats as text, compared after the path's own extension
    /// is lowered, so ".JSON" also matches.
    /// </summary>
    private static string[] FILE_EXTS = new string[] {
        ".tcross", ".json", ".txt", ".cpp", ".hpp", ".html", ".css", ".webmanifest", ".cs", ".c", ".h", ".xml", ".xaml", ".js", ".jsx", ".ts", ".tsx", ".gitignore", ".svg", ".md", ".yaml", ".yml", ".toml", ".tcasm", ".dart", ".bat", ".sh", ".lua", ".java", ".ini", ".go", ".crossarchiveignore"
    };
    /// <summary>
    /// Factory the tab strip calls to create a tab on request; it hands back AddItem's result as a
    /// plain object.
    /// </summary>
    public Func<object> NewItemFactory => AddItem;

    public EventHandler<CloseLastTabEventArgs> Closed { get; }
    public EventHandler<TabClosingEventArgs> ClosingTab { get; }

    /// <summary>
    /// Builds a new welcome tab on every read, so each caller gets its own instance.
    /// </summary>
    public TabItemViewModel WelcomePage => new TabItemViewModel() {
        Header = "Welcome",
        Body = new WelcomeViewModel(this)
    };

    [ObservableProperty]
    private TabItemViewModel _selectedTab;

    private ProjectFileNode _selectedProjectFile;
    /// <summary>
    /// Selecting a node in the project tree runs its action, if it has one, so selection works as
    /// the click that opens a file or project tab.
    /// </summary>
    public ProjectFileNode SelectedProjectFile { 
        get => _selectedProjectFile; 
        set {  
            _selectedProjectFile = value;
            value?.Click?.Invoke();
        }
    }

    [RelayCommand]
    private void Welcome() {
        // Reuses an existing welcome tab rather than opening a second one.
        foreach (var item in TabItems) { 
            if (item.Body is WelcomeViewModel) {
                SelectedTab= item;
                return;
            }
        }
        AddTab(WelcomePage);
    }

    [RelayCommand]
    private async Task WebsiteAsync() {
        var window = await WeakReferenceMessenger.Default.Send(new GetWindowMessage());
        if (window != null) {
            await window.Launcher.LaunchUriAsync(new Uri("https://crosslang.example/"));
        }
    }

    [RelayCommand]
    private async Task VideoDocumentationAsync() {
        var window = await WeakReferenceMessenger.Default.Send(new GetWindowMessage());
        if (window != null) {
            await window.Launcher.LaunchUriAsync(new Uri("https://video.example/c/crosslang"));
        }
    }

    [RelayCommand]
    private async Task DocumentationAsync() {
        var window = await WeakReferenceMessenger.Default.Send(new GetWindowMessage());
        if (window != null) {
            await window.Launcher.LaunchUriAsync(new Uri("https://crosslang.example/language-features/index.html"));
        }
    }

    /// <summary>
    /// Asks whether to save a modified document before its tab closes. Yes saves and lets the close
    /// go on, No closes without saving, and Cancel sets e.Cancel to keep the tab. With no window to
    /// own the dialog, no prompt shows and the close goes ahead.
    /// </summary>
    private async Task CloseTabAsync(TabClosingEventArgs e, ISavable savable) {
        var msgbox = MessageBoxManager.GetMessageBoxStandard("Save?", $"Do you want to save {Path.GetFileName(savable.FilePath)}.?", MsBox.Avalonia.Enums.ButtonEnum.YesNoCancel, MsBox.Avalonia.Enums.Icon.Question, windowStartupLocation: WindowStartupLocation.CenterScreen);
        var window = await WeakReferenceMessenger.Default.Send<GetWindowMessage>();
        if (window != null) {
            switch (await msgbox.ShowWindowDialogAsync(window)) {
                case MsBox.Avalonia.Enums.ButtonResult.Yes:
                    savable.Save();
                    break;
                case MsBox.Avalonia.Enums.ButtonResult.Cancel:
                    e.Cancel = true;
                    break;
            }
        }
    }

    /// <summary>
    /// True as soon as any tab holds an ISavable document whose Modified flag is set.
    /// </summary>
    public bool HasUnsaved {
        get {
            foreach (var item in TabItems) { 
                if (item.Body is ISavable doc && doc.Modified) {
                    return true;
                }
            }
            return false;
        }
    }

    public HttpClient Client { get; set; } = new HttpClient();
    public string CurrentProject { get; set; } = "";
    public ObservableCollection<TabItemViewModel> TabItems { get; } = new ObservableCollection<TabItemViewModel>();
    public ObservableCollection<ProjectFileNode> ProjectFiles { get; } = new ObservableCollection<ProjectFileNode>();

    public MainWindowViewModel(string[] args) {
        // The tab control reads e.Cancel when this handler returns, so the handler cannot simply
        // await the prompt. It runs a nested dispatcher loop until the token is cancelled. The
        // continuation that cancels it is scheduled on the UI context, which that nested loop
        // pumps, so the loop ends once CloseTabAsync has finished and set or left e.Cancel.
        this.ClosingTab = (sender, e) => {
            if (e.Item is TabItemViewModel tab && tab.Body is ISavable doc && doc.Modified) {
                using var source = new CancellationTokenSource();
                this.CloseTabAsync(e, doc).ContinueWith(_ => {
                    source.Cancel();
                }, TaskScheduler.FromCurrentSynchronizationContext());
                Dispatcher.UIThread.MainLoop(source.Token);
            }
        };
        // Each tick runs on the UI thread and writes a recovery snapshot. The timer is only
        // started in InitRecoveryAsync, after a slot id exists.
        timer.Interval = TimeSpan.FromMinutes(1);
        timer.Tick += (sender, e) => SaveRecovery();
        // A single command-line argument is taken as a project folder. If it loaded, no welcome
        // tab is added.
        if (args.Length == 1) {
            LoadProject(args[0]);
        }
        if (string.IsNullOrWhiteSpace(CurrentProject)) {
            TabItems.Add(WelcomePage);
        }
    }

    /// <summary>
    /// A new tab only gets a NewTabViewModel body while the project folder exists. Otherwise it is
    /// a tab with a header and no body.
    /// </summary>
    private object AddItem() { 
        TabItemViewModel result = new TabItemViewModel() { Header = "New Tab" };
        if (Directory.Exists(CurrentProject)) {
            result.Body = new NewTabViewModel(this, result);
        }
        return result;
    }

    private Avalonia.Threading.DispatcherTimer timer = new Avalonia.Threading.DispatcherTimer();

    /// <summary>
    /// Folders without cross.json are ignored and leave the previous project, and its autosave, in
    /// place. Once the folder is taken the timer is stopped, so autosave cannot write under the old
    /// proj_id while the slot for the new project is being found.
    /// </summary>
    internal void LoadProject(string path) {
        if (!File.Exists(Path.Combine(path, "cross.json")))
            return;
        timer.Stop();
        CrossLangShell.EnsureRecent(path);
        // Example: "/home/u/proj/" becomes "/home/u/proj". InitRecoveryAsync and SaveRecovery
        // compare and prefix-match this exact string.
        CurrentProject = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
        // Not awaited: the method runs synchronously up to its first await, so it is only certain
        // to have picked the slot by the time Refresh runs when no prompt is needed.
        InitRecoveryAsync();
        Refresh(CurrentProject);
    }

    [RelayCommand]
    public void RefreshListing() {
        // Does nothing unless the current folder still has a cross.json.
        if (!File.Exists(Path.Combine(CurrentProject, "cross.json")))
            return;
        Refresh(CurrentProject);
    }

    private void Refresh(string path) {
        // Builds the tree recursively, with subfolders first and then files. Each file node's
        // action captures its own path, because a foreach variable is fresh in every iteration.
        void Iterate(ObservableCollection<ProjectFileNode> nodes, string dir) {
            foreach (var item in Directory.EnumerateDirectories(dir)) {
                ObservableCollection<ProjectFileNode> nodes2 = new ObservableCollection<ProjectFileNode>();
                Iterate(nodes2, item);
                nodes.Add(new ProjectFileNode(Path.GetFileName(item), nodes2));
            }
            foreach (var item in Directory.EnumerateFiles(dir)) {
                nodes.Add(new ProjectFileNode(Path.GetFileName(item), () => OpenFile(item)));
            }
        }
        // Loading a project replaces the welcome page. i is stepped back after each removal so the
        // next item is not skipped.
        for (int i = 0; i < TabItems.Count; i++) {
            if (TabItems[i].Body is WelcomeViewModel) {
                TabItems.RemoveAt(i);
                i--;
            }
        }
        // A synthetic "Project" node with the three project tabs comes before the folder contents,
        // all under one root node named after the project folder.
        var nodes = new ObservableCollection<ProjectFileNode>() {
             new ProjectFileNode("Project", new ObservableCollection<ProjectFileNode>() { 
                 new ProjectFileNode("Configuration", () => OpenProjectConfig()),
                 new ProjectFileNode("Project Packages", () => OpenProjectPackages()),
                 new ProjectFileNode("Project Dependencies (folders)", () => OpenProjectDependencies())
             })
        };
        Iterate(nodes, path);
        ProjectFiles.Clear();
        ProjectFiles.Add(new ProjectFileNode(Path.GetFileName(path), nodes));
    }

    /// <summary>
    /// Recovery slots are numbered folders under the config directory, each with a sibling
    /// "&lt;id&gt;.json" naming its project. Example: folders 0, 2 and 2_tmp leave nextId at 3,
    /// since "2_tmp" fails to parse. If no config matches CurrentProject, the project gets slot 3.
    /// </summary>
    private async Task InitRecoveryAsync() {
        int nextId = 0;
        var recoveryDir = Path.Combine(CrossLangShell.CrossLangConfigDirectory, "DevStudio", "Recovery");
        // Nothing else creates the folder before the first SaveRecovery, which needs the slot set
        // here.
        Directory.CreateDirectory(recoveryDir);
        foreach (var dir in Directory.EnumerateDirectories(recoveryDir)) {
            if (int.TryParse(Path.GetFileName(dir), out var id)) {
                if (id >= nextId)
                    nextId = id + 1;
                var configFile = dir + ".json";
                if (File.Exists(configFile)) {
                    var cfg = JsonConvert.DeserializeObject<RecoveryConfig>(File.ReadAllText(configFile));
                    // This compares exact strings, which is why LoadProject makes the path full
                    // and trims trailing separators before it gets here.
                    if (cfg != null && cfg.ProjectDirectory == CurrentProject) {
                        proj_id = id;
                        if (cfg.HasRecovery) {
                            var msgbox = MessageBoxManager.GetMessageBoxStandard("Autorecovery", $"Found a autorecovery from {cfg.Date} do you want to load it?", MsBox.Avalonia.Enums.ButtonEnum.YesNo, MsBox.Avalonia.Enums.Icon.Question, windowStartupLocation: WindowStartupLocation.CenterScreen);
                            var window = await WeakReferenceMessenger.Default.Send<GetWindowMessage>();
                            // A project given on the command line loads before the main window
                            // shows, and the prompt needs a visible owner.
                            if (window != null && !window.IsVisible) {
                                var opened = new TaskCompletionSource();
                                window.Opened += (sender, e) => opened.TrySetResult();
                                await opened.Task;
                            }
                            if (window != null && await msgbox.ShowWindowDialogAsync(window) == MsBox.Avalonia.Enums.ButtonResult.Yes) {
                                // Overwrites the project's files with the saved copies, keeping
                                // their relative paths.
                                CopyDir(dir, CurrentProject);
                            }
                            // The flag is cleared whether or not the user accepted, so the same
                            // snapshot is offered only once.
                            cfg.HasRecovery = false;
                            File.WriteAllText(configFile, JsonConvert.SerializeObject(cfg));
                        }
                        timer.Start();
                        return;
                    }
                }
            }
        }
        this.proj_id = nextId;
        timer.Start();
    }

    /// <summary>
    /// Copies a folder tree recursively, creating subfolders as needed and replacing any files that
    /// already exist.
    /// </summary>
    private void CopyDir(string src, string dest) {
        foreach (var dir in Directory.EnumerateDirectories(src)) {
            var targetDir = Path.Combine(dest, Path.GetFileName(dir));
            Directory.CreateDirectory(targetDir);
            CopyDir(dir, targetDir);
        }
        foreach (var file in Directory.EnumerateFiles(src)) {
            var targetFile = Path.Combine(dest, Path.GetFileName(file));
            File.Copy(file, targetFile, true);
        }
    }

    /// <summary>
    /// Slot id for the current project's recovery data. -1 means no slot yet, and SaveRecovery does
    /// nothing.
    /// </summary>
    int proj_id = -1;

    /// <summary>
    /// Writes each modified document under the project to a temporary folder, then puts it in place
    /// of the slot folder. Example: with slot 3 and project /p, /p/src/a.tcross goes to
    /// Recovery/3_tmp/src/a.tcross, which then becomes Recovery/3/src/a.tcross.
    /// </summary>
    private void SaveRecovery() {
        if (this.proj_id == -1 || !Directory.Exists(this.CurrentProject))
            return;
        var id = this.proj_id;
        var tmpDir = Path.Combine(CrossLangShell.CrossLangConfigDirectory, "DevStudio", "Recovery", $"{id}_tmp");
        var finalDir = Path.Combine(CrossLangShell.CrossLangConfigDirectory, "DevStudio", "Recovery", $"{id}");
        Directory.CreateDirectory(tmpDir);
        bool saved = false;
        foreach (var item in this.TabItems) {
            // The trailing separator keeps files of a sibling folder such as /p2 from matching
            // project /p.
            if (item.Body is ISavable doc && doc.Modified && doc.FilePath.StartsWith(this.CurrentProject + Path.DirectorySeparatorChar)) {
                var relativePath = Path.GetRelativePath(this.CurrentProject, doc.FilePath);
                var dirPath = Path.GetDirectoryName(relativePath);
                if (dirPath != null) {
                    Directory.CreateDirectory(Path.Combine(tmpDir, dirPath));
                }
                doc.SaveRecovery(Path.Combine(tmpDir, relativePath));
                saved = true;
            }
        }
        // Old recovery content is removed even when nothing is modified now, so a stale snapshot
        // is never offered.
        if (Directory.Exists(finalDir)) {
            Directory.Delete(finalDir, true);
        }
        if (saved) {
            Directory.Move(tmpDir, finalDir);
            // HasRecovery is true only when at least one document was written. InitRecoveryAsync
            // prompts on this flag.
            File.WriteAllText(finalDir + ".json", JsonConvert.SerializeObject(new RecoveryConfig() { Date = DateTime.Now, ProjectDirectory = this.CurrentProject, HasRecovery = true }));
        } else {
            Directory.Delete(tmpDir, true);
            File.WriteAllText(finalDir + ".json", JsonConvert.SerializeObject(new RecoveryConfig() { Date = DateTime.Now, ProjectDirectory = this.CurrentProject, HasRecovery = false }));
        }
        // Keeps the slot folder present even when empty, because InitRecoveryAsync finds configs
        // only by enumerating these folders.
        Directory.CreateDirectory(finalDir);
    }

    [RelayCommand]
    private void InstallTool() {
        // Reuses the tab whose package manager is the tool kind. The next three commands do the
        // same for their own manager type.
        foreach (var item in TabItems) {
            if (item.Body is PackageManagerViewModel pm && pm.Packages is ToolPackageManager) {
                SelectedTab= item;
                return;
            }
        }
        AddTab(new TabItemViewModel() {
            Header="Tool Packages",
            Body=new PackageManagerViewModel(this, new ToolPackageManager())
        });
    }

    [RelayCommand]
    private void InstallTemplate() {
        foreach (var item in TabItems) {
            if (item.Body is PackageManagerViewModel pm && pm.Packages is TemplatePackageManager) {
                SelectedTab = item;
                return;
            }
        }
        AddTab(new TabItemViewModel() {
            Header = "Template Packages",
            Body = new PackageManagerViewModel(this, new TemplatePackageManager())
        });
    }

    [RelayCommand]
    private void InstallConsole() {
        foreach (var item in TabItems) {
            if (item.Body is PackageManagerViewModel pm && pm.Packages is ConsolePackageManager) {
                SelectedTab = item;
                return;
            }
        }
        AddTab(new TabItemViewModel() { 
            Header= "Console Packages",
            Body=new PackageManagerViewModel(this, new ConsolePackageManager())
        });
    }

    [RelayCommand]
    private void InstallWebApp() {
        foreach (var item in TabItems) {
            if (item.Body is PackageManagerViewModel pm && pm.Packages is WebAppPackageManager) {
                SelectedTab = item;
                return;
            }
        }
        AddTab(new TabItemViewModel() {
            Header = "Web Application Packages",
            Body = new PackageManagerViewModel(this, new WebAppPackageManager())
        });
    }

    private void OpenProjectDependencies() {
        if (Directory.Exists(CurrentProject) && File.Exists(Path.Combine(CurrentProject, "cross.json"))) {
            foreach (var item in TabItems) {
                // Matched on project folder, so a dependencies tab left from a previously loaded
                // project is not reused.
                if (item.Body is AddProjectReferenceViewModel ae && ae.ProjectDirectory == CurrentProject) {
                    SelectedTab = item;
                    return;
                }
            }
            AddTab(new TabItemViewModel() {
                Header = "Project Dependencies (folders)",
                Body = new AddProjectReferenceViewModel(CurrentProject)
            });
        }
    }

    private void OpenProjectPackages() {
        if (Directory.Exists(CurrentProject)) {
            var fileName = Path.Combine(CurrentProject, "cross.json");
            if (File.Exists(fileName)) {
                foreach (var item in TabItems) {
                    // A project packages tab belongs to the project whose cross.json it edits.
                    if (item.Body is PackageManagerViewModel pm && pm.Packages is ProjectPackageManager ppm && ppm.Path == fileName) {
                        SelectedTab = item;
                        return;
                    }
                }
                AddTab(new TabItemViewModel() {
                    Header = "Project Packages",
                    Body = new PackageManagerViewModel(this, new ProjectPackageManager(fileName))
                });
            }
        }
    }

    private void OpenProjectConfig() {
        if (Directory.Exists(CurrentProject)) {
            var fileName = Path.Combine(CurrentProject, "cross.json");
            foreach (var item in TabItems) {
                // Matched on the full cross.json path of the current project.
                if (item.Body is ProjectConfigurationViewModel pcvm && pcvm.FilePath == fileName) {
                    SelectedTab = item;
                    return;
                }
            }
            var tab = new TabItemViewModel();
            tab.Header = "Project Configuration";
            tab.Body = new ProjectConfigurationViewModel(fileName, tab);
            AddTab(tab);
        }
    }
    
    [RelayCommand]
    private async Task ReferenceAsync() {
        // Runs the command-line tool in the process's working directory to produce a reference
        // file in the config directory, then opens that file if it exists.
        await CrossLangShell.RunCommandAsync(Environment.CurrentDirectory, "crosslang", "docs", "--reference");
        var refFile = Path.Combine(CrossLangShell.CrossLangConfigDirectory, "Reference.crvm");
        Console.WriteLine(refFile);
        if (File.Exists(refFile)) {
            // The ".crvm" extension is not in FILE_EXTS, so this goes through OpenOtherFile to the
            // CRVM viewer.
            OpenFile(refFile);
        }
    }

    public void OpenFile(string path) {
        bool isText = false;
        // Example: ".gitignore" is its own extension and matches, while a file with no extension
        // yields an empty extension that matches nothing here.
        string ext = Path.GetExtension(path).ToLower();
        foreach (var item in FILE_EXTS) {
            if (ext == item) {
                isText = true;
            }
        }
        // Build files named by convention count as text. "Dockerfile.dev" also matches, since only
        // the last extension is stripped.
        if (Path.GetFileNameWithoutExtension(path).ToLower() == "dockerfile") {
            isText = true;
        }
        if (Path.GetFileNameWithoutExtension(path).ToLower() == "makefile") {
            isText = true;
        }
        if (!isText) {
            OpenOtherFile(path, ext);
            return;
        }
        foreach (var item in TabItems) {
            // Paths are compared as exact strings, so the same file reached through a different
            // spelling of its path opens a second tab.
            if (item.Body is FileEditorViewModel fevm && fevm.FilePath == path) {
                SelectedTab = item;
                return;
            }
        }
        var tab = new TabItemViewModel() {
            Header=Path.GetFileName(path)
        };
        tab.Body = new FileEditorViewModel(path, tab);
        AddTab(tab);
    }

    private void OpenOtherFile(string path, string ext) {
        // Only ".crvm" is handled. Any other non-text file is silently ignored.
        if (ext == ".crvm") {
            foreach (var item in TabItems) {
                if (item.Body is CRVMViewerViewModel crvm && crvm.FilePath == path) {
                    SelectedTab = item;
                    return;
                }
            }
            try {
                // If the viewer constructor throws, the exception is written to the console and no
                // tab is added.
                var vvm = new CRVMViewerViewModel(path);
                var tab = new TabItemViewModel() {
                    Header = Path.GetFileName(path),
                    Body = vvm
                };
                AddTab(tab);
            } catch (Exception e) {
                Console.WriteLine(e);
            }
        }
    }

    /// <summary>
    /// Adds the tab and makes it the selected one, which every opener in this class relies on to
    /// bring the new tab forward.
    /// </summary>
    private void AddTab(TabItemViewModel item) {
        TabItems.Add(item);
        SelectedTab = item;
    }

    [RelayCommand]
    public async Task NewProjectAsync() {
        // The reply is the new project's folder. A blank reply means none was created.
        string result = await WeakReferenceMessenger.Default.Send(new NewProjectMessage());
        if (!string.IsNullOrWhiteSpace(result)) {
            LoadProject(result);
        }
    }

    [RelayCommand]
    public async Task OpenProjectAsync() {
        var opts = new FolderPickerOpenOptions {
            AllowMultiple = false,
            Title = "Open Project",
        };
        var window = await WeakReferenceMessenger.Default.Send<GetWindowMessage>();
        // The picker opens at the project directory from settings.
        opts.SuggestedStartLocation = await window.StorageProvider.TryGetFolderFromPathAsync(CrossLangShell.Settings.ProjectDirectory);
        var result = await window.StorageProvider.OpenFolderPickerAsync(opts);
        // Only a single folder with a local path is used. LoadProject still ignores it unless it
        // contains cross.json.
        if (result.Count == 1) {
            var path = result[0].TryGetLocalPath();
            if (!string.IsNullOrWhiteSpace(path)) {
                LoadProject(path);
            }
        }
    }

    [RelayCommand]
    private void OpenProjectInFileManager() {
        if (Directory.Exists(CurrentProject)) {
            CrossLangShell.OpenFolderInFileManager(CurrentProject);
        }
    }

    [RelayCommand]
    private void OpenProjectInTerminal() {
        if (Directory.Exists(CurrentProject)) {
            CrossLangShell.OpenTerminalInFolder(CurrentProject);
        }
    }

    [RelayCommand]
    private void BuildAndRun() {
        // Every tab is saved first, so the build reads what the editors show. Build, PublishAsync
        // and PushPackageAsync do the same.
        this.SaveAll();
        if (Directory.Exists(CurrentProject)) {
            CrossLangShell.RunProjectInFolder(CurrentProject);
        }
    }

    [RelayCommand]
    private void Build() {
        this.SaveAll();
        if (Directory.Exists(CurrentProject)) {
            CrossLangShell.BuildProjectInFolder(CurrentProject);
        }
    }

    [RelayCommand]
    private void Save() {
        // Saves only the selected tab. With no selection this does nothing.
        SelectedTab?.Save();
    }

    [RelayCommand]
    public void SaveAll() {
        foreach (TabItemViewModel tab in TabItems) {
            tab.Save();
        }
    }

    [RelayCommand]
    private void AddPackage() {
        if (Directory.Exists(CurrentProject) && File.Exists(Path.Combine(CurrentProject, "cross.json"))) {
            OpenProjectPackages();
        }
    }

    [RelayCommand]
    private async Task PublishAsync() {
        this.SaveAll();
        if (Directory.Exists(CurrentProject)) {
            await WeakReferenceMessenger.Default.Send(new PublishMessage(CurrentProject));
        }
    }

    [RelayCommand]
    private async Task PushPackageAsync() {
        this.SaveAll();
        if (Directory.Exists(CurrentProject)) {
            var msgbox = MessageBoxManager.GetMessageBoxStandard("Push Package Confirmation", $"Are you sure you want to push the package?", MsBox.Avalonia.Enums.ButtonEnum.YesNo, MsBox.Avalonia.Enums.Icon.Question, windowStartupLocation: WindowStartupLocation.CenterScreen);
            var window = await WeakReferenceMessenger.Default.Send<GetWindowMessage>();
            // The push runs only on an explicit Yes. With no window, no dialog shows and nothing
            // is pushed.
            if (window != null && await msgbox.ShowWindowDialogAsync(window) == MsBox.Avalonia.Enums.ButtonResult.Yes) {
                CrossLangShell.PushProjectInFolder(CurrentProject);
            }
        }
    }
}
