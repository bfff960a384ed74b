/*
 * Tests the main window headlessly, one scenario per test, each on a fresh throwaway project from
 * TestApp.MakeProject so no test sees another's edits. Tests that need views show a real
 * MainWindow through TestApp.Show and end with TestApp.Close. Tree entries are opened through
 * TestApp.Open, which sets SelectedProjectFile and runs pending UI jobs before it looks up the
 * view the new tab shows. The autosave timer and its tick are private, so they are reached by
 * reflection on the "timer" field and the "SaveRecovery" method.
 */
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CrossLangDevStudio.ViewModels;
using CrossLangDevStudio.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tabalonia.Controls;
using Xunit;

namespace CrossLangDevStudio.Tests;

public class MainWindowTests
{
    [AvaloniaFact]
    public void StartsOnTheWelcomeTab()
    {
        // An empty argument list means no project, so the selected tab must be the welcome tab and
        // exactly one WelcomeView must be in the visual tree.
        var vm = new MainWindowViewModel([]);
        var window = TestApp.Show(vm);
        Assert.IsType<WelcomeViewModel>(vm.SelectedTab.Body);
        Assert.Single(window.GetVisualDescendants().OfType<WelcomeView>());
        TestApp.Close(window);
    }

    [AvaloniaFact]
    public void OpeningAProjectFolderBuildsTheTree()
    {
        var dir = TestApp.MakeProject();
        // Passing the folder as the single argument opens it at construction, before any window
        // exists.
        var vm = new MainWindowViewModel([dir]);
        var root = vm.ProjectFiles.Single();
        Assert.Equal("Demo", root.Title);
        // The expected order puts the virtual "Project" node first, then the src folder, then the
        // two files.
        Assert.Equal(["Project", "src", "cross.json", "Sample.crvm"], root.SubNodes!.Select(n => n.Title));
        Assert.Equal(["Configuration", "Project Packages", "Project Dependencies (folders)"], vm.Node("Project").SubNodes!.Select(n => n.Title));
        Assert.Equal("main.tcross", vm.Node("src").SubNodes!.Single().Title);
        // Once a project is open, no welcome tab is left among the tabs.
        Assert.DoesNotContain(vm.TabItems, t => t.Body is WelcomeViewModel);
    }

    [AvaloniaFact]
    public void ARelativeProjectFolderOpensUnderItsFullPath()
    {
        var dir = TestApp.MakeProject();
        // A relative path ending in "/." must still resolve to the same full path MakeProject
        // returned. For example, "../tmp/cls-test-x/Demo/." becomes ".../cls-test-x/Demo".
        var vm = new MainWindowViewModel([Path.GetRelativePath(Environment.CurrentDirectory, dir) + "/."]);
        Assert.Equal(dir, vm.CurrentProject);
        Assert.Equal("Demo", vm.ProjectFiles.Single().Title);
    }

    [AvaloniaFact]
    public void TextFileOpensInAnEditorTabAndSaves()
    {
        var dir = TestApp.MakeProject();
        var vm = new MainWindowViewModel([dir]);
        var window = TestApp.Show(vm);
        var view = window.Open<FileEditorView>(vm, "src", "main.tcross");
        var editor = Assert.IsType<FileEditorViewModel>(view.DataContext);
        // The editor control itself is the view's content, so the test reads and writes text
        // through it directly.
        Assert.Same(editor.TextEditor, view.Content);
        Assert.Equal("Console.WriteLine(\"Hi\");\n", editor.TextEditor.Text);

        editor.TextEditor.Text = "print(1);\n";
        // An edit marks the tab header with a trailing "*". The save below must write the file,
        // drop the star and clear HasUnsaved.
        Assert.Equal("main.tcross*", vm.SelectedTab.Header);
        vm.SaveCommand.Execute(null);
        Assert.Equal("print(1);\n", File.ReadAllText(Path.Combine(dir, "src", "main.tcross")));
        Assert.Equal("main.tcross", vm.SelectedTab.Header);
        Assert.False(vm.HasUnsaved);
        TestApp.Close(window);
    }

    [AvaloniaFact]
    public void PackageOpensInTheViewerWithItsFunctionsAndClasses()
    {
        var dir = TestApp.MakeProject();
        var vm = new MainWindowViewModel([dir]);
        var window = TestApp.Show(vm);
        var view = window.Open<CRVMViewerView>(vm, "Sample.crvm");
        // Inlines are read first and Text is the fallback, so blocks built from runs and plain
        // blocks both contribute to the text.
        var text = string.Join("\n", view.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Inlines?.Text ?? t.Text));
        Assert.Contains("/^Adds two numbers^/", text);
        // The \s* gaps accept any spacing between tokens, so only the order of the tokens is
        // checked.
        Assert.Matches(@"func\s*Add\s*\(\s*a, b\s*\)", text);
        Assert.Matches(@"class\s*Greeter\s*\{", text);
        Assert.Matches(@"public\s*Greet\s*\(\s*who\s*\)", text);
        Assert.Matches(@"public\s*count\s*;", text);
        TestApp.Close(window);
    }

    [AvaloniaFact]
    public void ProjectConfigurationSavesToCrossJson()
    {
        var dir = TestApp.MakeProject();
        var vm = new MainWindowViewModel([dir]);
        var window = TestApp.Show(vm);
        var config = Assert.IsType<ProjectConfigurationViewModel>(window.Open<ProjectConfigurationView>(vm, "Project", "Configuration").DataContext);
        Assert.Equal("Demo", config.Name);
        config.Name = "Renamed";
        // Type is an index into CrossLangShell.ProjectTypes, so the test looks up "tool" by
        // position instead of hard-coding a number.
        config.Type = Array.IndexOf(CrossLangShell.ProjectTypes, "tool");
        config.Description = "About it";
        Assert.Equal("Project Configuration*", vm.SelectedTab.Header);
        config.SaveCommand.Execute(null);

        var json = JObject.Parse(File.ReadAllText(Path.Combine(dir, "cross.json")));
        Assert.Equal("Renamed", (string?)json["name"]);
        Assert.Equal("tool", (string?)json["info"]!["type"]);
        Assert.Equal("About it", (string?)json["info"]!["description"]);
        // "../Other" comes from MakeProject's default cross.json. Saving must keep fields the form
        // did not edit.
        Assert.Equal("../Other", (string?)json["project_dependencies"]![0]);
        Assert.Equal("Project Configuration", vm.SelectedTab.Header);

        // A build past 16383 doesn't fit a package's version, so the version in the file stays.
        config.Version = "1.0.0.16384-prod";
        config.SaveCommand.Execute(null);
        Assert.Equal("1.0.0.0-dev", (string?)JObject.Parse(File.ReadAllText(Path.Combine(dir, "cross.json")))["version"]);
        TestApp.Close(window);
    }

    [AvaloniaFact]
    public void ProjectDependenciesRemovesAReference()
    {
        var dir = TestApp.MakeProject();
        var vm = new MainWindowViewModel([dir]);
        var window = TestApp.Show(vm);
        var deps = Assert.IsType<AddProjectReferenceViewModel>(window.Open<AddProjectReferenceView>(vm, "Project", "Project Dependencies (folders)").DataContext);
        // Removal rewrites cross.json at once, with no save command, and the name field must
        // survive the rewrite.
        deps.References.Single(r => r.Path == "../Other").RemoveCommand.Execute(null);
        Assert.Empty(deps.References);
        var json = JObject.Parse(File.ReadAllText(Path.Combine(dir, "cross.json")));
        Assert.Empty(json["project_dependencies"]!);
        Assert.Equal("Demo", (string?)json["name"]);
        TestApp.Close(window);
    }

    [AvaloniaFact]
    public void AutosaveKeepsAnUnsavedEditAndLoadingTheProjectAgainOffersIt()
    {
        var dir = TestApp.MakeProject();
        // The project is loaded after the window shows, the reverse of the second half of this
        // test, which builds the view model first.
        var vm = new MainWindowViewModel([]);
        var window = TestApp.Show(vm);
        vm.LoadProject(dir);
        var timer = Autosave(vm);
        Assert.True(timer.IsEnabled);
        var editor = (FileEditorViewModel)window.Open<FileEditorView>(vm, "src", "main.tcross").DataContext!;
        editor.TextEditor.Text = "unsaved();\n";

        // What the timer's tick runs.
        typeof(MainWindowViewModel).GetMethod("SaveRecovery", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(vm, null);
        // Stopped so no later tick rewrites the snapshot while the test inspects it.
        timer.Stop();
        var recovery = Path.Combine(TestApp.Config, "DevStudio", "Recovery");
        // Finds the recovery file whose ProjectDirectory is this project. It yields null, with
        // file set to "", when no such file exists.
        RecoveryConfig? Slot(out string file)
        {
            file = Directory.GetFiles(recovery, "*.json").FirstOrDefault(f => JsonConvert.DeserializeObject<RecoveryConfig>(File.ReadAllText(f))!.ProjectDirectory == dir) ?? "";
            return file == "" ? null : JsonConvert.DeserializeObject<RecoveryConfig>(File.ReadAllText(file));
        }
        Assert.True(Slot(out var slot)!.HasRecovery);
        // slot[..^5] cuts ".json" (5 characters) off the recovery file's path, giving the snapshot
        // folder beside it. For example, ".../Recovery/a.json" becomes ".../Recovery/a".
        Assert.Equal("unsaved();\n", File.ReadAllText(Path.Combine(slot[..^5], "src", "main.tcross")));
        editor.Modified = false;
        TestApp.Close(window);

        // Loaded again as the app starts with a project: the view model is made before the window
        // shows.
        window = new MainWindow();
        // DataContext is set before Show, so the recovery offer must work when the project loads
        // before the window exists.
        window.DataContext = new MainWindowViewModel([dir]);
        window.Show();
        var prompt = window.Dialog<Window>();
        // The Yes button is found by its text and its command run directly, as a click would.
        var yes = prompt.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "Yes");
        yes.Command!.Execute(yes.CommandParameter);
        // Restoring writes the file asynchronously, so the test pumps UI jobs until the snapshot
        // text is back in the project file. The recovery flag must then be cleared.
        TestApp.Until(() => File.ReadAllText(Path.Combine(dir, "src", "main.tcross")) == "unsaved();\n");
        Assert.False(Slot(out _)!.HasRecovery);
        TestApp.Close(window);
    }

    [AvaloniaFact]
    public void OpeningAFolderWithoutCrossJsonKeepsTheProjectAndItsAutosave()
    {
        var dir = TestApp.MakeProject();
        var vm = new MainWindowViewModel([dir]);
        // src has no cross.json, so this load must leave the current project and its running
        // autosave timer as they were.
        vm.LoadProject(Path.Combine(dir, "src"));
        Assert.Equal(dir, vm.CurrentProject);
        Assert.True(Autosave(vm).IsEnabled);
        // Stopped so the timer does not fire after the test ends.
        Autosave(vm).Stop();
    }

    /// <summary>
    /// The timer whose tick writes the recovery snapshot.
    /// </summary>
    static DispatcherTimer Autosave(MainWindowViewModel vm)
        => (DispatcherTimer)typeof(MainWindowViewModel).GetField("timer", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(vm)!;

    [AvaloniaFact]
    public void NewTabCreatesAFileAndAFolder()
    {
        var dir = TestApp.MakeProject();
        var vm = new MainWindowViewModel([dir]);
        var window = TestApp.Show(vm);
        // AddItem adds whatever NewItemFactory returns to ItemsSource and selects it, as the "+"
        // button would.
        var tabs = window.GetVisualDescendants().OfType<TabsControl>().Single();

        tabs.AddItem();
        // Running jobs lets the new tab's view be created before the test looks for it.
        Dispatcher.UIThread.RunJobs();
        var newTab = Assert.IsType<NewTabViewModel>(window.GetVisualDescendants().OfType<NewTabView>().Single().DataContext);
        newTab.FilePath = "src/extra.tcross";
        // Creating the file must replace the new-tab page with an editor tab named after the file.
        newTab.CreateFileCommand.Execute(null);
        Assert.True(File.Exists(Path.Combine(dir, "src", "extra.tcross")));
        Assert.Equal("extra.tcross", vm.SelectedTab.Header);
        Assert.DoesNotContain(vm.TabItems, t => t.Body is NewTabViewModel);

        tabs.AddItem();
        Dispatcher.UIThread.RunJobs();
        newTab = Assert.IsType<NewTabViewModel>(vm.SelectedTab.Body);
        newTab.FilePath = "lib";
        newTab.CreateDirectoryCommand.Execute(null);
        Assert.True(Directory.Exists(Path.Combine(dir, "lib")));
        // The new folder must appear directly under the project's root node.
        Assert.Contains(vm.ProjectFiles.Single().SubNodes!, n => n.Title == "lib");

        // A download the server refuses leaves the file at the path as it was.
        tabs.AddItem();
        Dispatcher.UIThread.RunJobs();
        newTab = Assert.IsType<NewTabViewModel>(vm.SelectedTab.Body);
        newTab.FilePath = "src/main.tcross";
        // The first configured server is the test's package server, and it holds no such file.
        newTab.Url = CrossLangShell.GetServers()[0] + "missing.tcross";
        var download = newTab.DownloadFileCommand.ExecuteAsync(null);
        // The download is asynchronous, so UI jobs are pumped until its task completes.
        TestApp.Until(() => download.IsCompleted);
        // A failure is reported by rewriting Url with a "FAILED: " prefix. The existing
        // main.tcross must keep its original text.
        Assert.StartsWith("FAILED: ", newTab.Url);
        Assert.Equal("Console.WriteLine(\"Hi\");\n", File.ReadAllText(Path.Combine(dir, "src", "main.tcross")));
        TestApp.Close(window);
    }
}
