/*
 * Treats console apps as packages kept under the CrossLang config directory. Each subfolder of
 * ConsoleApps that holds a .crvm file named after the folder counts as one install. GetFiles finds
 * those files, and both listing and uninstalling load each one with CrossLangFile to read its name
 * and version. Installing is handed to the crosslang command-line tool, run in the current
 * directory.
 */
using Newtonsoft.Json;

namespace CrossLangDevStudio.Models;

public class ConsolePackageManager : IPackageManager
{
    public string Filter => "console";

    private IEnumerable<string> GetFiles()
    {
        string consoleAppsDir = Path.Combine(CrossLangShell.CrossLangConfigDirectory, "ConsoleApps");
        if (Directory.Exists(consoleAppsDir))
        {
            foreach (var v in Directory.EnumerateDirectories(consoleAppsDir))
            {
                // For folder ConsoleApps/foo the expected file is ConsoleApps/foo/foo.crvm;
                // folders without it are skipped.
                string f = Path.Combine(v, Path.GetFileName(v) + ".crvm");
                if (File.Exists(f))
                {
                    yield return f;
                }
            }
        }
    }
    public IEnumerable<CrossLangDependency> GetInstalledPackages()
    {
        foreach (var v in GetFiles())
        {
            CrossLangFile c = new();
            try
            {
                c.Load(v);
            }
            catch (Exception)
            {
                // A file that fails to load is left out of the list instead of ending the
                // enumeration.
                continue;
            }
            yield return new()
            {
                Name = c.Name,
                Version = c.Version
            };
        }
    }

    public async Task InstallPackageAsync(string name, CrossLangVersion version)
    {
        await CrossLangShell.RunCommandAsync(Environment.CurrentDirectory, "crosslang", "install-console", name, "--version=" + version);
    }
    public void UninstallPackage(string name)
    {
        foreach (var v in GetFiles())
        {
            CrossLangFile c = new();
            try
            {
                c.Load(v);
                if (name == c.Name)
                {
                    string? dir = Path.GetDirectoryName(v);
                    if (dir is not null)
                    {
                        // Deletes the app's whole folder recursively and returns at the first name
                        // match; any exception, from loading or deleting, is swallowed and the
                        // search moves on to the next file.
                        Directory.Delete(dir, true);
                    }
                    return;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
