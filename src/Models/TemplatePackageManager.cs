/*
 * Manages template packages kept as subfolders of the Templates folder in the CrossLang config
 * directory. Listing and uninstalling both walk the project files from GetFiles and load each one
 * to read its name and version. Installing runs the crosslang install-template command instead.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System;

namespace CrossLangDevStudio.Models
{
    public class TemplatePackageManager : IPackageManager
    {
        public string Filter => "template";

        /// <summary>
        /// Lazily yields one file per subfolder, named after that subfolder: Templates/Foo gives
        /// Templates/Foo/Foo.crvm. A missing Templates folder yields nothing.
        /// </summary>
        IEnumerable<string> GetFiles()
        {
            var templates = Path.Combine(CrossLangShell.CrossLangConfigDirectory, "Templates");
            if (Directory.Exists(templates))
            {
                foreach (var directory in Directory.EnumerateDirectories(templates))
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
                    // Any load failure skips just that file, so one broken package does not end
                    // the listing.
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
            // Runs in the current working directory and passes the version's string form after
            // --version=.
            await CrossLangShell.RunCommandAsync(Environment.CurrentDirectory, "crosslang", "install-template", name, "--version=" + version);
        }

        public void UninstallPackage(string name)
        {
            foreach (var file in GetFiles())
            {
                var fil = new CrossLangFile();
                try
                {
                    // Names compare case-sensitively, only the first match is acted on, and any
                    // exception, including a failed delete, is swallowed.
                    fil.Load(file);
                    if (name == fil.Name)
                    {
                        // Only the .crvm file is removed; the folder remains, but GetFiles no
                        // longer lists it.
                        File.Delete(file);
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
