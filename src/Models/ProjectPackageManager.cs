/*
 * Manages a project's dependencies by editing the JSON config file at Path directly. Every call
 * reads and deserializes the whole file. Both write paths reserialize it indented, with null
 * values left out. GetInstalledPackages yields lazily, so the file is only read once enumeration
 * starts.
 */
using Newtonsoft.Json;

namespace CrossLangDevStudio.Models;

public class ProjectPackageManager(string path) : IPackageManager
{
    public string Path { get; init; } = path;

    public string Filter => "lib,compile_tool";

    public IEnumerable<CrossLangDependency> GetInstalledPackages()
    {
        CrossLangConfig? cfg = JsonConvert.DeserializeObject<CrossLangConfig>(File.ReadAllText(Path));
        if (cfg is not null)
        {
            foreach (var item in cfg.Dependencies)
            {
                yield return item;
            }
        }
    }

    public async Task InstallPackageAsync(string name, CrossLangVersion version)
    {
        CrossLangConfig cfg = JsonConvert.DeserializeObject<CrossLangConfig>(await File.ReadAllTextAsync(Path)) ?? new();
        cfg.Dependencies ??= [];
        bool found = false;
        foreach (var v in cfg.Dependencies)
        {
            if (v.Name == name)
            {
                found = true;
                // An install never downgrades: if the requested version is not newer than the
                // listed one, the entry stays as it is, though the file is still rewritten.
                if (version.CompareTo(v.Version) <= 0)
                {
                    // already have new enough version
                    break;
                }
                v.Version = version;
                break;
            }
        }
        // A name that is not listed is appended as a new dependency entry.
        if (!found)
        {
            cfg.Dependencies.Add(new()
            {
                Name = name,
                Version = version,
            });
        }
        await File.WriteAllTextAsync(Path, JsonConvert.SerializeObject(cfg, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore }));
    }

    public void UninstallPackage(string name)
    {
        CrossLangConfig cfg = JsonConvert.DeserializeObject<CrossLangConfig>(File.ReadAllText(Path)) ?? new();
        cfg.Dependencies ??= [];
        foreach (var v in cfg.Dependencies)
        {
            if (v.Name == name)
            {
                // Removing inside the foreach works only because the loop breaks right after it;
                // just the first entry with that name is removed.
                cfg.Dependencies.Remove(v);
                break;
            }
        }
        File.WriteAllText(Path, JsonConvert.SerializeObject(cfg, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore }));
    }
}
