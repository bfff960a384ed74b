/*
 * Drives package work end to end against the shared local package server: each test pushes
 * packages with TestApp.Push, opens a package, publish or project tab, and pumps UI jobs with
 * TestApp.Until while asynchronous commands finish. Package names are made unique, so packages
 * left on the server by other tests cannot match a search. Search and SearchAndInstall walk the
 * path a user takes: search, press the row's main button, wait for the version dialog to fill,
 * then install. Results are checked in cross.json, the config folder or the returned rows.
 */
using System.IO.Compression;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CrossLangDevStudio.Models;
using CrossLangDevStudio.ViewModels;
using CrossLangDevStudio.Views;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CrossLangDevStudio.Tests;

/// <summary>
/// The jobs that run through the crosslang tool and the package server (their stand-ins here).
/// </summary>
public class PackageJobTests
{
    /// <summary>
    /// Appends the first eight hex digits of a new Guid, so "Lib" becomes "Lib" plus eight digits.
    /// The name differs from every earlier push to the shared server.
    /// </summary>
    static string Unique(string name) => name + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Runs the package tab's search and returns its one row.
    /// </summary>
    static PackageManagerViewModel.Package Search(PackageManagerViewModel packages)
    {
        // The command is asynchronous and the test runs on the UI thread, so the task is polled
        // while UI jobs run. Single fails unless the search term matches exactly one package.
        var search = packages.SearchPackagesCommand.ExecuteAsync(null);
        TestApp.Until(() => search.IsCompleted);
        return packages.PackageList.Single();
    }

    /// <summary>
    /// Searches a package tab for one package and installs the version the dialog shows.
    /// </summary>
    static PackageManagerViewModel.Package SearchAndInstall(MainWindow window, PackageManagerViewModel packages, string name)
        => SearchAndInstall(window, packages, name, out _);

    /// <summary>
    /// As a user does: waits for the version dialog to show a version, then installs it.
    /// </summary>
    static PackageManagerViewModel.Package SearchAndInstall(MainWindow window, PackageManagerViewModel packages, string name, out ComboBox versions)
    {
        packages.Search = name;
        var row = Search(packages);
        Assert.Equal(name, row.Name);
        // Pressing the main button opens the version dialog, so its task stays incomplete until
        // the dialog's install runs.
        var install = row.MainButtonCommand.ExecuteAsync(null);
        var dialog = window.Dialog<InstallPackageDialog>();
        var combo = versions = dialog.GetVisualDescendants().OfType<ComboBox>().Single();
        // The dialog fills its version list after it shows, so installing before a version is
        // selected would have nothing to install.
        TestApp.Until(() => combo.SelectedItem != null);
        ((InstallPackageDialogViewModel)dialog.DataContext!).InstallCommand.Execute(null);
        // The row must report IsInstalled once the install task completes.
        TestApp.Until(() => install.IsCompleted);
        Assert.True(row.IsInstalled);
        return row;
    }

    [AvaloniaFact]
    public void NewProjectCreatesAndOpensAProjectFromATemplate()
    {
        // The parent of a fresh temp project is an otherwise empty folder, a free place for the
        // new project.
        var parent = Path.GetDirectoryName(TestApp.MakeProject())!;
        var vm = new MainWindowViewModel([]);
        var window = TestApp.Show(vm);
        var pending = vm.NewProjectCommand.ExecuteAsync(null);
        var dialog = (NewProjectDialogViewModel)window.Dialog<NewProjectDialog>().DataContext!;
        dialog.ParentDirectory = parent;
        dialog.SelectedTemplate = dialog.CrossLangTemplates.Single(t => t.Name == "Console Application");
        // The dialog proposes a name from the template name without spaces plus "1", so "Console
        // Application" gives "ConsoleApplication1".
        Assert.Equal("ConsoleApplication1", dialog.Name);
        dialog.OKCommand.Execute(null);
        // OK finishes the dialog, and the pending command then creates the project and opens it as
        // the current project.
        TestApp.Until(() => pending.IsCompleted);

        var dir = Path.Combine(parent, "ConsoleApplication1");
        Assert.Equal(dir, vm.CurrentProject);
        Assert.Equal("ConsoleApplication1", (string?)JObject.Parse(File.ReadAllText(Path.Combine(dir, "cross.json")))["name"]);
        Assert.Equal("main.tcross", vm.Node("src").SubNodes!.Single().Title);
        TestApp.Close(window);
    }

    [AvaloniaFact]
    public void ProjectPackagesListsAPushedPackageAndInstallingAddsItToCrossJson()
    {
        var lib = Unique("Lib");
        // The "-prod" version is pushed so the row's info can be checked against it.
        TestApp.Push(lib, "lib", "2.1.0.0-prod");
        var dir = TestApp.MakeProject();
        var vm = new MainWindowViewModel([dir]);
        var window = TestApp.Show(vm);
        var packages = Assert.IsType<PackageManagerViewModel>(window.Open<PackageManagerView>(vm, "Project", "Project Packages").DataContext);

        var row = SearchAndInstall(window, packages, lib);
        // The account part comes from the server, so only the tab-separated version prefix and
        // type suffix are checked.
        Assert.StartsWith("Version: 2.1.0.0-prod\tAccount: ", row.Info);
        Assert.EndsWith("\tType: lib", row.Info);
        Assert.Equal("About " + lib, row.Description);
        // Installing must add one dependencies entry with the package's name and the exact version
        // the dialog showed.
        var dep = JObject.Parse(File.ReadAllText(Path.Combine(dir, "cross.json")))["dependencies"]!.Single();
        Assert.Equal(lib, (string?)dep["name"]);
        Assert.Equal("2.1.0.0-prod", (string?)dep["version"]);

        // A package whose icon can't be had is still listed, without an icon.
        vm.Client = new HttpClient(new NoIcons());
        Assert.Null(Search(packages).Icon);
        TestApp.Close(window);
    }

    /// <summary>
    /// Answers each icon request with 404, as a server does for a package without an icon.
    /// </summary>
    class NoIcons() : DelegatingHandler(new HttpClientHandler())
    {
        /// <summary>
        /// Only paths ending in package_icon.png are answered with 404; every other request goes
        /// through a real HttpClientHandler.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
            => request.RequestUri!.AbsolutePath.EndsWith("package_icon.png") ? Task.FromResult(new HttpResponseMessage(System.Net.HttpStatusCode.NotFound)) : base.SendAsync(request, token);
    }

    [AvaloniaFact]
    public void AfterOpeningAnotherProjectAddPackageInstallsIntoThatProject()
    {
        var lib = Unique("Lib");
        TestApp.Push(lib, "lib");
        var first = TestApp.MakeProject();
        var vm = new MainWindowViewModel([first]);
        var window = TestApp.Show(vm);
        // This package tab belongs to the first project and stays open after the second project is
        // loaded.
        window.Open<PackageManagerView>(vm, "Project", "Project Packages");
        var second = TestApp.MakeProject();
        vm.LoadProject(second);
        // AddPackageCommand opens a package tab for the now current project, and the test uses
        // that newly selected tab.
        vm.AddPackageCommand.Execute(null);

        SearchAndInstall(window, Assert.IsType<PackageManagerViewModel>(vm.SelectedTab.Body), lib);
        Assert.Equal(lib, (string?)JObject.Parse(File.ReadAllText(Path.Combine(second, "cross.json")))["dependencies"]!.Single()["name"]);
        // The first project's cross.json must not even gain a dependencies key.
        Assert.Null(JObject.Parse(File.ReadAllText(Path.Combine(first, "cross.json")))["dependencies"]);
        TestApp.Close(window);
    }

    [AvaloniaFact]
    public void TheVersionDialogShowsTheFirstVersionAndInstallsTheOneShown()
    {
        var lib = Unique("Lib");
        TestApp.Push(lib, "lib", "1.0.0.0-prod");
        TestApp.Push(lib, "lib", "1.2.0.0-prod");
        var dir = TestApp.MakeProject();
        var vm = new MainWindowViewModel([dir]);
        var window = TestApp.Show(vm);
        var packages = Assert.IsType<PackageManagerViewModel>(window.Open<PackageManagerView>(vm, "Project", "Project Packages").DataContext);

        SearchAndInstall(window, packages, lib, out var versions);
        Assert.Equal(2, versions.ItemCount);
        Assert.Equal(0, versions.SelectedIndex);
        // Each entry's Text starts with the version followed by " at ", so only that prefix is
        // checked.
        Assert.StartsWith("1.2.0.0-prod at ", ((InstallPackageDialogViewModel.VersionObject)versions.SelectedItem!).Text);
        var dep = JObject.Parse(File.ReadAllText(Path.Combine(dir, "cross.json")))["dependencies"]!.Single();
        Assert.Equal("1.2.0.0-prod", (string?)dep["version"]);
        TestApp.Close(window);
    }

    [AvaloniaFact]
    public void AnInstalledTemplateIsOfferedByNewProjectUntilUninstalled()
    {
        var template = Unique("Template");
        // Push sets short_name_pretty to the name plus " Pretty", and that is the name New Project
        // shows for an installed template.
        TestApp.Push(template, "template");
        var vm = new MainWindowViewModel([]);
        var window = TestApp.Show(vm);
        vm.InstallTemplateCommand.Execute(null);
        var packages = Assert.IsType<PackageManagerViewModel>(vm.SelectedTab.Body);

        var row = SearchAndInstall(window, packages, template);
        // A fresh dialog view model is built each time, so the check sees the installed templates
        // as they are now.
        Assert.Contains(new NewProjectDialogViewModel().CrossLangTemplates, t => t.Name == template + " Pretty");
        // The row is fetched again by a new search, which must now offer Uninstall.
        row = Search(packages);
        Assert.Equal("Uninstall", row.MainButtonText);

        row.MainButtonCommand.Execute(null);
        // After uninstalling, a fresh dialog must no longer offer the template, and a new search
        // must show Install again.
        Assert.DoesNotContain(new NewProjectDialogViewModel().CrossLangTemplates, t => t.Name == template + " Pretty");
        Assert.Equal("Install", Search(packages).MainButtonText);
        TestApp.Close(window);
    }

    [AvaloniaFact]
    public void AnInstalledToolIsListedAsInstalledAndUninstallRemovesIt()
    {
        var tool = Unique("Tool");
        TestApp.Push(tool, "tool");
        var vm = new MainWindowViewModel([]);
        var window = TestApp.Show(vm);
        vm.InstallToolCommand.Execute(null);
        var packages = Assert.IsType<PackageManagerViewModel>(vm.SelectedTab.Body);

        SearchAndInstall(window, packages, tool);
        // An installed tool lives at Tools/<name>/<name>.crvm under the config folder.
        var installed = Path.Combine(TestApp.Config, "Tools", tool, tool + ".crvm");
        Assert.True(File.Exists(installed));
        var row = Search(packages);
        Assert.Equal("Uninstall", row.MainButtonText);

        row.MainButtonCommand.Execute(null);
        // Uninstall removes the tool's whole folder. The same row switches back to Install without
        // a new search.
        Assert.False(Directory.Exists(Path.GetDirectoryName(installed)));
        Assert.Equal("Install", row.MainButtonText);
        TestApp.Close(window);
    }

    [AvaloniaFact]
    public void PageTwoListsThePackagesPastTheFirstTwenty()
    {
        var prefix = Unique("Paged");
        // 22 tools are pushed with two-digit suffixes 00 to 21, so they sort by their names. A
        // page size of 20 leaves 20 and 21 for page 2.
        for (int i = 0; i < 22; i++)
            TestApp.Push(prefix + i.ToString("00"), "tool");
        var vm = new MainWindowViewModel([]);
        var window = TestApp.Show(vm);
        vm.InstallToolCommand.Execute(null);
        // Running jobs lets the package tab's view be created before the test looks for its page
        // control.
        Dispatcher.UIThread.RunJobs();
        var view = window.GetVisualDescendants().OfType<PackageManagerView>().Single();
        var packages = (PackageManagerViewModel)view.DataContext!;
        packages.Search = prefix;
        // The page is set on the NumericUpDown in the view, so the binding carries it to the view
        // model before the search.
        view.GetVisualDescendants().OfType<NumericUpDown>().Single().Value = 2;
        var search = packages.SearchPackagesCommand.ExecuteAsync(null);
        TestApp.Until(() => search.IsCompleted);
        Assert.Equal([prefix + "20", prefix + "21"], packages.PackageList.Select(p => p.Name));
        TestApp.Close(window);
    }

    [AvaloniaFact]
    public void PublishPacksThePublishedFolderIntoAZip()
    {
        var prefix = Unique("Runtime");
        // The pushed archive package's name is the prefix plus ".linux", and loading with that
        // prefix must add a "linux" target after the built-in ones.
        TestApp.Push(prefix + ".linux", "archive");
        var dir = TestApp.MakeProject();
        var vm = new MainWindowViewModel([dir]);
        var window = TestApp.Show(vm);
        var pending = vm.PublishCommand.ExecuteAsync(null);
        var dialog = (PublishDialogViewModel)window.Dialog<PublishDialogView>().DataContext!;
        dialog.Prefix = prefix;
        var load = dialog.LoadCommand.ExecuteAsync(null);
        TestApp.Until(() => load.IsCompleted);
        Assert.Equal(["copy", "crvm", "cmake", "header", "linux"], dialog.Targets.Select(t => t.Real));

        var zip = Path.Combine(dir, "..", "out.zip");
        // Index 4 is the "linux" target in the list just checked. OutputType 1 selects the zip
        // output the test expects.
        dialog.TargetIndex = 4;
        dialog.OutputType = 1;
        dialog.Output = zip;
        var publish = dialog.PublishCommand.ExecuteAsync(null);
        TestApp.Until(() => publish.IsCompleted);
        using var archive = ZipFile.OpenRead(zip);
        // Entry order in a zip is not fixed, so names are sorted before comparing. The zip must
        // hold the project's package and the runtime's package.
        Assert.Equal(["Demo.crvm", prefix + ".linux.crvm"], archive.Entries.Select(e => e.FullName).Order());
        TestApp.Close(window);
    }

    [AvaloniaFact]
    public void HelpReferenceOpensTheReferenceInThePackageViewer()
    {
        var vm = new MainWindowViewModel([]);
        var window = TestApp.Show(vm);
        var pending = vm.ReferenceCommand.ExecuteAsync(null);
        TestApp.Until(() => pending.IsCompleted);
        var viewer = Assert.IsType<CRVMViewerViewModel>(vm.SelectedTab.Body);
        // The reference is written to Reference.crvm in the config folder and opened in the
        // package viewer.
        Assert.Equal(Path.Combine(TestApp.Config, "Reference.crvm"), viewer.FilePath);
        Assert.Contains(viewer.Functions, f => f.Name == "println" && f.Args == "text");
        Assert.Contains(viewer.Classes, c => c.Name == "Console" && c.Entries.Any(e => e.Name == "WriteLine"));
        // Exactly one viewer must be in the visual tree, so the reference did not open twice.
        Assert.Single(window.GetVisualDescendants().OfType<CRVMViewerView>());

        // Without crosslang on PATH there is nothing to run, and that is no error.
        var path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", "");
        try
        {
            pending = vm.ReferenceCommand.ExecuteAsync(null);
            TestApp.Until(() => pending.IsCompleted);
            Assert.False(pending.IsFaulted);
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }
        TestApp.Close(window);
    }
}
