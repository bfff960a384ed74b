/*
 * Manages web app packages kept as subfolders of the WebApps folder in the CrossLang config
 * directory. GetFiles supplies one project file per app. Listing and removal load those files to
 * match names and read versions, while installation runs the crosslang install-webapp command.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System;

namespace CrossLangDevStudio.Models
{
    public class WebAppPackageManager : IPackageManager
    {
        public string Filter => "webapp";

        /// <summary>
        /// Lazily yields each subfolder's project file: WebApps/Site gives WebApps/Site/Site.crvm.
        /// Subfolders without that file are skipped, and a missing WebApps folder yields nothing.
        /// </summary>
        IEnumerable<string> GetFiles()
        {
            var webapps = Path.Combine(CrossLangShell.CrossLangConfigDirectory, "WebApps");
            if (Directory.Exists(webapps))
            {
                foreach (var directory in Directory.EnumerateDirectories(webapps))
                {
                    var projectfile = Path.Combine(directory, Path.GetFileName(directory) + ".crvm");
                    if (File.Exists(projectfile))
                        yield return projectfile;
                }
            }
        }

        public IEnumerable<CrossLangDependency> GetInstalledPackages()
        {
            foreach (var file in GetFiles())
            {
                var fil = new CrossLangFile();
                try
                {
                    // Exceptions from loading drop only that app from the results.
                    fil.Load(file);
                }
                catch (Exception)
                {
                    continue;
                }
                yield return new CrossLangDependency() { Name = fil.Name, Version = fil.Version };
            }
        }

        public async Task InstallPackageAsync(string name, CrossLangVersion version)
        {
            // Executed from the current working directory, passing the version's string form as
            // --version=.
            await CrossLangShell.RunCommandAsync(Environment.CurrentDirectory, "crosslang", "install-webapp", name, "--version=" + version);
        }

        public void UninstallPackage(string name)
        {
            foreach (var file in GetFiles())
            {
                var fil = new CrossLangFile();
                try
                {
                    // Case-sensitive name match; only the first matching app is removed.
                    // Exceptions from load or delete are caught and the search continues.
                    fil.Load(file);
                    if (name == fil.Name)
                    {
                        var dir = Path.GetDirectoryName(file);
                        if (dir != null)
                            Directory.Delete(dir, true);
                        return;
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
