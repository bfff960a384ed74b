using Avalonia;
using Avalonia.Headless;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.Messaging;
using CrossLangDevStudio.Models;
using CrossLangDevStudio.ViewModels;
using CrossLangDevStudio.Views;

[assembly: AvaloniaTestApplication(typeof(CrossLangDevStudio.Tests.TestApp))]

namespace CrossLangDevStudio.Tests;

public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    /// <summary>
    /// A project folder with cross.json, a source file and a compiled package.
    /// </summary>
    public static string MakeProject(string crossJson = """{"name":"Demo","version":"1.0.0.0-dev","info":{"type":"console"},"project_dependencies":["../Other"]}""")
    {
        var dir = Path.Combine(Path.GetTempPath(), "cls-test-" + Guid.NewGuid().ToString("N"), "Demo");
        Directory.CreateDirectory(Path.Combine(dir, "src"));
        File.WriteAllText(Path.Combine(dir, "cross.json"), crossJson);
        File.WriteAllText(Path.Combine(dir, "src", "main.tcross"), "Console.WriteLine(\"Hi\");\n");
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", "Sample.crvm"), Path.Combine(dir, "Sample.crvm"));
        return dir;
    }

    /// <summary>
    /// Shows the main window as the app does, for a view model.
    /// </summary>
    public static MainWindow Show(MainWindowViewModel vm)
    {
        var window = new MainWindow { DataContext = vm };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        return window;
    }

    public static void Close(MainWindow window)
    {
        WeakReferenceMessenger.Default.UnregisterAll(window);
        window.Close();
    }

    public static ProjectFileNode Node(this MainWindowViewModel vm, params string[] path)
    {
        var node = vm.ProjectFiles.Single();
        foreach (var title in path)
            node = node.SubNodes!.Single(n => n.Title == title);
        return node;
    }

    /// <summary>
    /// Clicks a tree entry and returns the view that its tab shows.
    /// </summary>
    public static T Open<T>(this MainWindow window, MainWindowViewModel vm, params string[] path) where T : Avalonia.Controls.Control
    {
        vm.SelectedProjectFile = vm.Node(path);
        Dispatcher.UIThread.RunJobs();
        return window.GetVisualDescendants().OfType<T>().Single();
    }
}
