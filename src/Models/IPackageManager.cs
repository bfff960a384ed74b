/*
 * Defines a package manager contract: install a named package at a given version asynchronously,
 * uninstall by name, list installed dependencies, and expose a filter string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
namespace CrossLangDevStudio.Models
{
    public interface IPackageManager
    {
        Task InstallPackageAsync(string name, CrossLangVersion version);
        string Filter { get; }
        void UninstallPackage(string name);
        IEnumerable<CrossLangDependency> GetInstalledPackages();
    }
}
