/*
 * Adds helpers over strings and IPackageManager: a one-line summary for descriptions, an installed
 * check that scans GetInstalledPackages for an exact name match, and an install overload that
 * takes a dependency record.
 */
namespace CrossLangDevStudio.Models;

public static class PackageManagerExtensions
{
    public static string Summarize(this string txt)
    {
        string[] lines = txt.Replace("\r", "").Split('\n');
        bool cut = false;
        if (lines.Length > 1)
        {
            cut = true;
        }
        if (lines.Length == 0)
        {
            return "";
        }
        if (lines[0].Length > 120)
        {
            cut = true;
            lines[0] = lines[0][..120];
        }
        // Example: "abc\ndef" gives "abc...", a 130-character single line gives its first 120
        // characters plus "...", and a short single line comes back unchanged.
        if (cut)
        {
            return lines[0] + "...";
        }
        return lines[0];
    }
    public static bool IsPackageInstalled(this IPackageManager pm, string name)
    {
        foreach (var v in pm.GetInstalledPackages())
        {
            if (v.Name == name)
            {
                return true;
            }
        }
        return false;
    }
    public static async Task InstallPackageAsync(this IPackageManager pm, CrossLangDependency dep)
    {
        await pm.InstallPackageAsync(dep.Name, dep.Version);
    }
}
