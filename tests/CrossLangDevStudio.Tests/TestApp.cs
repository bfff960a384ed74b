using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Avalonia;
using Avalonia.Headless;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.Messaging;
using CrossLangDevStudio.Models;
using CrossLangDevStudio.ViewModels;
using CrossLangDevStudio.Views;
using Newtonsoft.Json.Linq;

[assembly: AvaloniaTestApplication(typeof(CrossLangDevStudio.Tests.TestApp))]
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CrossLangDevStudio.Tests;

public static class TestApp
{
    public static string Config { get; private set; } = "";
    static Process? server;

    /// <summary>
    /// Runs once before the tests: the crosslang stand-in on PATH with its own config folder, and
    /// the package server stand-in on 127.0.0.1 named in that folder's package_servers.json.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp()
    {
        var stubs = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(stubs, "stubs", "crosslang")))
            stubs = Path.GetDirectoryName(stubs)!;
        stubs = Path.Combine(stubs, "stubs");
        var root = Path.Combine(Path.GetTempPath(), "cls-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("CROSSLANG_CONFIG_DIR", Path.Combine(root, "config"));
        Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        server = Process.Start("python3", [Path.Combine(stubs, "package_server.py"), port.ToString(), Path.Combine(root, "server")]);
        AppDomain.CurrentDomain.ProcessExit += (_, _) => server.Kill();
        Config = CrossLangShell.CrossLangConfigDirectory;
        File.WriteAllText(Path.Combine(Config, "package_servers.json"), $"[\"http://127.0.0.1:{port}/\"]");
        for (int i = 0; i < 100; i++)
        {
            try { new TcpClient("127.0.0.1", port).Dispose(); break; }
            catch (SocketException) { Thread.Sleep(100); }
        }
        return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }

    /// <summary>
    /// Runs the UI's jobs until the condition holds.
    /// </summary>
    public static void Until(Func<bool> done)
    {
        var end = DateTime.Now.AddSeconds(20);
        while (!done())
        {
            if (DateTime.Now > end)
                throw new TimeoutException();
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(20);
        }
    }

    public static T Dialog<T>(this MainWindow window) where T : Avalonia.Controls.Window
    {
        Until(() => window.OwnedWindows.OfType<T>().Any(w => w.IsVisible));
        return window.OwnedWindows.OfType<T>().First(w => w.IsVisible);
    }

    /// <summary>
    /// Makes a project of the given type and pushes its package to the server, as CPKG > Push
    /// Package does.
    /// </summary>
    public static string Push(string name, string type, string version = "1.0.0.0-dev")
    {
        var info = new JObject { ["type"] = type, ["description"] = "About " + name, ["short_name_pretty"] = name + " Pretty", ["template_info"] = new JObject { ["type"] = "lib" } };
        var dir = MakeProject(new JObject { ["name"] = name, ["version"] = version, ["info"] = info }.ToString());
        var push = CrossLangShell.RunCommandAsync(dir, "crosslang", "upload-package");
        Until(() => push.IsCompleted);
        return dir;
    }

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
