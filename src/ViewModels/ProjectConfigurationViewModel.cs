/*
 * Edits a project's JSON configuration inside a tab. The constructor loads the file straight into
 * backing fields, so opening the tab does not count as an edit. Each property setter sets
 * Modified, which adds "*" to the tab header. Save writes through SaveRecovery and then clears the
 * flag. SaveRecovery reads the current file at FilePath again, overlays the edited values and
 * writes the result to the path it is given, so keys this view does not edit are kept.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.IO;

namespace CrossLangDevStudio.ViewModels;

public partial class ProjectConfigurationViewModel : ViewModelBase, ISavable
{
    /// <summary>
    /// This is the tab whose header shows whether there are unsaved changes.
    /// </summary>
    private TabItemViewModel tab;
    public string FilePath { get; }
    private bool _modified;
    public bool Modified
    {
        get => _modified;
        set
        {
            _modified = value;
            if (value)
                tab.Header = "Project Configuration*";
            else
                tab.Header = "Project Configuration";
        }
    }
    private string _name;
    private string _version;
    private string _icon;
    private string _maintainer;
    private string _repository;
    private string _homepage;
    private string _license;
    private string _shortname;
    private string _shortnamepretty;
    private string _description;
    private int _type;
    public string Name
    {
        get => _name;
        // Every setter marks the tab modified, even when the new value equals the old one and
        // SetProperty raises no change.
        set { Modified = true; SetProperty(ref _name, value); }
    }
    public string Version
    {
        get => _version;
        set { Modified = true; SetProperty(ref _version, value); }
    }
    public string Icon
    {
        get => _icon;
        set { Modified = true; SetProperty(ref _icon, value); }
    }
    public string Maintainer
    {
        get => _maintainer;
        set { Modified = true; SetProperty(ref _maintainer, value); }
    }
    public string Homepage
    {
        get => _homepage;
        set { Modified = true; SetProperty(ref _homepage, value); }
    }
    public string Repository
    {
        get => _repository;
        set { Modified = true; SetProperty(ref _repository, value); }
    }
    public string License
    {
        get => _license;
        set { Modified = true; SetProperty(ref _license, value); }
    }
    public string ShortName
    {
        get => _shortname;
        set { Modified = true; SetProperty(ref _shortname, value); }
    }
    public string ShortNamePretty
    {
        get => _shortnamepretty;
        set { Modified = true; SetProperty(ref _shortnamepretty, value); }
    }
    public string Description
    {
        get => _description;
        set { Modified = true; SetProperty(ref _description, value); }
    }
    public int Type
    {
        get => _type;
        set { Modified = true; SetProperty(ref _type, value); }
    }

    public ProjectConfigurationViewModel(string configPath, TabItemViewModel tab)
    {
        FilePath = configPath;
        this.tab = tab;
        // Fields are assigned directly, bypassing the setters, so loading leaves Modified false; a
        // file that deserializes to null yields the defaults below.
        var cfg = JsonConvert.DeserializeObject<CrossLangConfig>(File.ReadAllText(configPath));
        _name = cfg?.Name ?? "";
        _version = cfg?.Version.ToString() ?? "1.0.0.0-dev";
        _icon = cfg?.Icon ?? "";
        _repository = cfg?.Info?.Repository ?? "";
        _homepage = cfg?.Info?.HomePage ?? "";
        _maintainer = cfg?.Info?.Maintainer ?? "";
        _license = cfg?.Info?.License ?? "";
        _shortname = cfg?.Info?.ShortName ?? "";
        _shortnamepretty = cfg?.Info?.ShortNamePretty ?? "";
        // Type is stored as an index into CrossLangShell.ProjectTypes: a missing type looks up
        // "console", and an unknown string gives -1, which falls back to index 0.
        int typeIndex = Array.IndexOf(CrossLangShell.ProjectTypes, cfg?.Info?.Type ?? "console");
        _type = typeIndex == -1 ? 0 : typeIndex;
        _description = cfg?.Info?.Description ?? "";
    }

    [RelayCommand]
    public void Save()
    {
        SaveRecovery(FilePath);
        Modified = false;
    }
    public void SaveRecovery(string path)
    {
        // This reads FilePath, not path, so a recovery copy still starts from the real file's
        // other settings; an empty deserialize starts from a new config.
        var cfg = JsonConvert.DeserializeObject<CrossLangConfig>(File.ReadAllText(FilePath)) ?? new();
        cfg.Name = Name;
        // Version text that does not parse leaves the file's previous version in place.
        if (CrossLangVersion.TryParse(Version, out CrossLangVersion version))
            cfg.Version = version;
        // Blank fields become null, and the Ignore setting below drops null keys, e.g. a Homepage
        // of "  " removes the key from the written file; Name is written even when blank.
        cfg.Icon = string.IsNullOrWhiteSpace(Icon) ? null : Icon;
        cfg.Info.Description = string.IsNullOrWhiteSpace(Description) ? null : Description;
        cfg.Info.HomePage = string.IsNullOrWhiteSpace(Homepage) ? null : Homepage;
        cfg.Info.License = string.IsNullOrWhiteSpace(License) ? null : License;
        cfg.Info.Maintainer = string.IsNullOrWhiteSpace(Maintainer) ? null : Maintainer;
        cfg.Info.Repository = string.IsNullOrWhiteSpace(Repository) ? null : Repository;
        cfg.Info.ShortName = string.IsNullOrWhiteSpace(ShortName) ? null : ShortName;
        cfg.Info.ShortNamePretty = string.IsNullOrWhiteSpace(ShortNamePretty) ? null : ShortNamePretty;
        // The index maps back to the project type string, the reverse of the lookup in the
        // constructor.
        cfg.Info.Type = CrossLangShell.ProjectTypes[Type];
        File.WriteAllText(path, JsonConvert.SerializeObject(cfg, Formatting.Indented, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore }));
    }
}
