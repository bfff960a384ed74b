/*
 * Backs the publish dialog, where the user picks a target, a package-name prefix and an output
 * form. PublishAsync runs the CrossLang publish step and, for archive outputs, packs the
 * publish/<target> folder under the project path into a zip or tar file. LoadAsync rebuilds the
 * target list: the built-in targets come first, then runtime targets found by paging through the
 * chosen server's archive search. OutputType is an index shared by its setter, BrowseAsync and
 * PublishAsync: 0 directory, 1 zip, 2 tar, 3 gzip tar, 4 bzip2 tar. Closing is signalled by
 * sending PublishCloseMessage through the messenger.
 */
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.Input;
using CrossLangDevStudio.Messages;
using CrossLangDevStudio;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Tar;
using CrossLangDevStudio.Models;

namespace CrossLangDevStudio.ViewModels;

public partial class PublishDialogViewModel : ViewModelBase
{
    /// <summary>
    /// Project directory; it is passed to the publish step, and archives are packed from its
    /// publish subfolder.
    /// </summary>
    public string Path { get; }
    [ObservableProperty]
    private int _serverIndex;
    /// <summary>
    /// Package-name prefix: it narrows the server search in LoadAsync, is stripped from the results
    /// there, and is passed to the publish step.
    /// </summary>
    [ObservableProperty]
    private string _prefix = "Seltezo.CrossLang.Runtime";
    public ObservableCollection<string> Servers { get; } = [];
    public ObservableCollection<Target> Targets { get; } = [];
    [ObservableProperty]
    private int _targetIndex;
    [ObservableProperty]
    private string _output = "";
    [ObservableProperty]
    private string _outputLabel = "Directory To Publish To (Optional)";
    private int _outputType;
    /// <summary>
    /// Setting OutputType through this property keeps OutputLabel in step; values outside 0 to 4
    /// leave the label unchanged.
    /// </summary>
    public int OutputType
    {
        get => _outputType;
        set
        {
            _outputType = value;
            switch (value)
            {
                case 0:
                    OutputLabel = "Directory To Publish To (Optional)";
                    break;
                case 1:
                    OutputLabel = "Zip Path";
                    break;
                case 2:
                case 3:
                case 4:
                    OutputLabel = "Tar Path";
                    break;
            }
        }
    }
    public PublishDialogViewModel(string path)
    {
        Path = path;
        foreach (var server in CrossLangShell.GetServers())
        {
            Servers.Add(server);
        }
        Targets.Add(new("copy", "Just Copy"));
        Targets.Add(new("crvm", "Merge"));
        Targets.Add(new("cmake", "CMake"));
        Targets.Add(new("header", "C++ Header"));
        TargetIndex = 0;
    }
    [RelayCommand]
    private async Task BrowseAsync()
    {
        // The host window comes from the messenger so its storage provider can show pickers; a
        // canceled picker or a path that is not local leaves Output unchanged.
        Window window = await WeakReferenceMessenger.Default.Send(new GetWindowMessage());
        if (OutputType == 0)
        {
            IStorageProvider sp = window.StorageProvider;
            FolderPickerOpenOptions options = new()
            {
                Title = "Pick publish folder",
            };
            var dirs = await sp.OpenFolderPickerAsync(options);
            if (dirs.Count > 0)
            {
                string? path = dirs[0].TryGetLocalPath();
                if (!string.IsNullOrWhiteSpace(path))
                {
                    Output = path;
                }
            }
        }
        else
        {
            // zip is the default, so OutputType 1 needs no case of its own.
            string ext = "zip";
            switch (OutputType)
            {
                case 2:
                    ext = "tar";
                    break;
                case 3:
                    ext = "tar.gz";
                    break;
                case 4:
                    ext = "tar.bz2";
                    break;
            }
            IStorageProvider sp = window.StorageProvider;
            FilePickerSaveOptions options = new()
            {
                Title = "Save " + ext,
                DefaultExtension = "." + ext,
                FileTypeChoices = [
                    new FilePickerFileType(ext.ToUpper()){
                        Patterns = ["." + ext]
                    }
                ],
            };
            var file = await sp.SaveFilePickerAsync(options);
            if (file is not null)
            {
                var path = file.TryGetLocalPath();
                if (!string.IsNullOrWhiteSpace(path))
                {
                    Output = path;
                }
            }
        }
    }
    [RelayCommand]
    private async Task LoadAsync()
    {
        // Starting from a clear list keeps repeated loads from duplicating entries, and the
        // selection goes back to the first built-in target.
        Targets.Clear();
        Targets.Add(new("copy", "Just Copy"));
        Targets.Add(new("crvm", "Merge"));
        Targets.Add(new("cmake", "CMake"));
        Targets.Add(new("header", "C++ Header"));
        TargetIndex = 0;
        // With no valid server selected, only the built-in targets remain.
        if (ServerIndex < 0 || ServerIndex >= Servers.Count)
        {
            return;
        }
        string url = Servers[ServerIndex].TrimEnd('/') + "/api/v1/search?type=archive";
        if (!string.IsNullOrWhiteSpace(Prefix))
        {
            // The query always ends in exactly one dot: both "A.B" and "A.B." send q=A.B.
            url += "&q=" + System.Web.HttpUtility.UrlEncode(Prefix.TrimEnd('.')) + ".";
        }
        Window? w = await WeakReferenceMessenger.Default.Send(new GetWindowMessage());
        if (w is not null)
        {
            if (w.DataContext is MainWindowViewModel mwvm)
            {
                int page = 0;
                bool hadany = false;
                do
                {
                    // The offset counts up by one per request; the loop ends after a page that
                    // deserializes with an empty package list.
                    string resp = await mwvm.Client.GetStringAsync($"{url}&offset={page}");
                    page++;
                    PackageManagerViewModel.SearchResult? sr = Newtonsoft.Json.JsonConvert.DeserializeObject<PackageManagerViewModel.SearchResult>(resp);
                    if (sr is not null)
                    {
                        hadany = sr.Packages.Count > 0;
                        foreach (PackageManagerViewModel.SearchPackage sp in sr.Packages)
                        {
                            string name = sp.Name;
                            if (!string.IsNullOrWhiteSpace(Prefix))
                            {
                                // Strips the prefix plus its dot, e.g. prefix
                                // "Seltezo.CrossLang.Runtime" turns
                                // "Seltezo.CrossLang.Runtime.linux" into "linux"; names shorter
                                // than that throw.
                                int pos = Prefix.TrimEnd('.').Length + 1;
                                name = name[pos..];
                            }
                            Targets.Add(new(name, name));
                        }
                    }
                }
                while (hadany);
            }
        }
    }
    [RelayCommand]
    private async Task PublishAsync()
    {
        // Real holds the identifier, not the display text; TargetIndex must be in range or the
        // indexer throws.
        string ident = Targets[TargetIndex].Real;
        // A directory is passed only for OutputType 0; archive outputs publish with an empty
        // directory argument and are then packed from Path/publish/<ident>.
        await CrossLangShell.PublishAsync(Path, ident, Prefix, OutputType == 0 ? Output : "");
        if (OutputType > 0)
        {
            switch (OutputType)
            {
                case 1:
                    FastZip fz = new();
                    // Zips the folder recursively (the true argument) with no file filter.
                    fz.CreateZip(Output, System.IO.Path.Combine(Path, "publish", ident), true, null);
                    break;
                case 2:
                    {
                        using FileStream fileStream = File.Create(Output);
                        CreateTar(fileStream, ident);
                        break;
                    }
                case 3:
                    {
                        using FileStream fileStream = File.Create(Output);
                        using ICSharpCode.SharpZipLib.GZip.GZipOutputStream gzipStream = new(fileStream);
                        CreateTar(gzipStream, ident);
                        break;
                    }
                case 4:
                    {
                        using FileStream fileStream = File.Create(Output);
                        using ICSharpCode.SharpZipLib.BZip2.BZip2OutputStream bzipStream = new(fileStream);
                        CreateTar(bzipStream, ident);
                        break;
                    }
            }
        }
        // Close is requested whether or not an archive was written; an exception above skips it.
        WeakReferenceMessenger.Default.Send(new PublishCloseMessage());
    }
    [RelayCommand]
    private void Cancel()
    {
        WeakReferenceMessenger.Default.Send(new PublishCloseMessage());
    }

    private void CreateTar(Stream strm, string ident)
    {
        string sourceFolder = System.IO.Path.Combine(Path, "publish", ident);

        using (TarArchive tarArchive = TarArchive.CreateOutputTarArchive(strm, System.Text.Encoding.UTF8))
        {
            // RootPath gets forward slashes and no trailing slash, e.g. C:\p\publish\linux\
            // becomes C:/p/publish/linux.
            tarArchive.RootPath = System.IO.Path.DirectorySeparatorChar == '/' ? sourceFolder : sourceFolder.Replace('\\', '/');
            if (tarArchive.RootPath.EndsWith("/"))
            {
                tarArchive.RootPath = tarArchive.RootPath.Remove(tarArchive.RootPath.Length - 1);
            }
            DirectoryContents(tarArchive, sourceFolder);
        }
    }
    private void DirectoryContents(TarArchive tarArchive, string src)
    {
        // Writes the directory's own entry non-recursively, then each of its files, then recurses
        // into its subfolders, walking the tree depth first by hand.
        TarEntry tarDir = TarEntry.CreateEntryFromFile(src);
        tarArchive.WriteEntry(tarDir, false);
        foreach (string f in System.IO.Directory.GetFiles(src))
        {
            TarEntry tarEntry = TarEntry.CreateEntryFromFile(f);
            // Only file entries get these fixed user and group ids; directory entries keep
            // whatever the library sets.
            tarEntry.TarHeader.UserId = 1000;
            tarEntry.TarHeader.GroupId = 1000;
            tarArchive.WriteEntry(tarEntry, true);
        }
        foreach (string d in System.IO.Directory.GetDirectories(src))
        {
            DirectoryContents(tarArchive, d);
        }
    }
}

/// <summary>
/// Pairs the identifier used for publishing (Real) with display text (Pretty); ToString returns the
/// display text.
/// </summary>
public class Target
{
    string _real;
    string _pretty;
    public Target(string real, string pretty)
    {
        _real = real;
        _pretty = pretty;
    }
    public string Real => _real;
    public string Pretty => _pretty;
    public override string ToString() => Pretty;
}
