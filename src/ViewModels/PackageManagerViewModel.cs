/*
 * Searches a package server picked from the shell's server list and turns each hit into a row that
 * can install or uninstall that package. The search command builds a query from the selected
 * server, the search text, the package manager's filter and the page. It deserializes the JSON
 * reply into SearchResult and SearchPackage and refills PackageList. Each Package row gets
 * delegates that capture the item, the trimmed server and the row itself. The row's commands pick
 * a delegate by IsInstalled, and an install first asks through the messenger which version to use.
 */
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CrossLangDevStudio.Messages;
using CrossLangDevStudio.Models;
using MsBox.Avalonia.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

namespace CrossLangDevStudio.ViewModels;

public partial class PackageManagerViewModel : ViewModelBase
{
    public IPackageManager Packages { get; }
    public MainWindowViewModel Main { get; }
    public ObservableCollection<Package> PackageList { get; } = [];
    public ObservableCollection<string> Servers { get; } = [];
    [ObservableProperty]
    private int _serverIndex;
    [ObservableProperty]
    [NotNull]
    private string _search = "";
    [ObservableProperty]
    private int _page = 1;
    public PackageManagerViewModel(MainWindowViewModel mvm, IPackageManager pm)
    {
        Main = mvm;
        Packages = pm;
        // Servers is filled once here, and ServerIndex indexes into it, starting at 0.
        foreach (var server in CrossLangShell.GetServers())
        {
            Servers.Add(server);
        }
    }
    [RelayCommand]
    private async Task SearchPackagesAsync()
    {
        var server = Servers[ServerIndex].TrimEnd('/');
        // The search text and filter are URL-encoded so spaces or '&' cannot break the query;
        // offset is Page - 1, so Page 1 sends offset=0 and Page 3 sends offset=2, always with
        // limit=20.
        var res = await Main.Client.GetStringAsync($"{server}/api/v1/search?q={HttpUtility.UrlEncode(Search)}&type={HttpUtility.UrlEncode(Packages.Filter)}&offset={Page - 1}&limit=20");
        var pres = JsonConvert.DeserializeObject<SearchResult>(res);
        // The old rows are cleared before parsing is checked, so a reply that deserializes to null
        // leaves the list empty.
        PackageList.Clear();
        if (pres != null)
        {
            foreach (var item in pres.Packages)
            {
                Package pkg = new();
                // UploadTime holds Unix seconds shown as a local date, e.g. 0 is 1970-01-01 UTC
                // converted to local time.
                var date = DateTimeOffset.FromUnixTimeSeconds(item.UploadTime).ToLocalTime().DateTime;
                pkg.Info = $"Version: {item.Version}\tAccount: {item.AccountName}\tUpdated: {date.ToShortDateString()}\tLicense: {item.License}\tType: {item.Type}";
                pkg.Version = item.Version;
                pkg.Name = item.Name;
                pkg.Description = item.Description.Summarize();
                // Setting IsInstalled also sets both button labels, so the row shows the right
                // buttons before it is added.
                pkg.IsInstalled = Packages.IsPackageInstalled(item.Name);
                pkg.Install = async () =>
                {
                    // The captured server is the one used for this search, so later changes to
                    // ServerIndex do not affect existing rows; a null reply installs nothing and
                    // leaves the row as it was.
                    var ver = await WeakReferenceMessenger.Default.Send(new InstallPackageMessage(Main.Client, item.Name, server));
                    if (ver != null)
                    {
                        await Packages.InstallPackageAsync(item.Name, ver.Value);
                        pkg.IsInstalled = true;
                    }
                };
                pkg.Uninstall = () =>
                {
                    Packages.UninstallPackage(item.Name);
                    pkg.IsInstalled = false;
                };
                // Icons are fetched one by one inside the loop, so each row appears only after its
                // icon has loaded. A row whose icon fails to load or decode is listed without one.
                try
                {
                    var icon = await Main.Client.GetByteArrayAsync($"{server}/api/v1/package_icon.png?name={HttpUtility.UrlEncode(item.Name)}&version={item.Version}");
                    using var mem = new MemoryStream(icon, false);
                    pkg.Icon = Bitmap.DecodeToHeight(mem, 64, BitmapInterpolationMode.HighQuality);
                }
                catch (Exception)
                {
                }
                PackageList.Add(pkg);
            }
        }
    }
    public partial class Package : ObservableObject
    {
        [ObservableProperty]
        [NotNull]
        private string _name = "";
        [ObservableProperty]
        private Avalonia.Media.IImage? _icon;
        [ObservableProperty]
        [NotNull]
        private string _info = "";
        [ObservableProperty]
        [NotNull]
        private string _description = "";
        /// <summary>
        /// IsInstalled is written by hand instead of generated so that its setter can keep the two
        /// button labels in step with it.
        /// </summary>
        private bool _isInstalled;
        [ObservableProperty]
        [NotNull]
        private string _mainButtonText = "";
        [ObservableProperty]
        [NotNull]
        private string _subButton1Text = "";
        public CrossLangVersion Version { get; set; }
        public Func<Task>? Install { get; set; }
        public Func<Task>? GetInfo { get; set; }
        public bool IsInstalled
        {
            get => _isInstalled;
            set
            {
                // true gives "Uninstall"/"Change Version" and false gives "Install"/"Info".
                SetProperty(ref _isInstalled, value);
                MainButtonText = value ? "Uninstall" : "Install";
                SubButton1Text = value ? "Change Version" : "Info";
            }
        }
        public Action? Uninstall { get; set; }
        [RelayCommand]
        private async Task MainButtonAsync()
        {
            // Reads the field, so the button uninstalls an installed package and otherwise runs
            // Install; a null delegate does nothing.
            if (_isInstalled)
                Uninstall?.Invoke();
            else if (Install != null)
                await Install();
        }
        [RelayCommand]
        private async Task SubButton1Async()
        {
            // For an installed package this reruns Install, which asks for a version again, so
            // "Change Version" reinstalls at the chosen version.
            if (_isInstalled)
                await (Install?.Invoke() ?? Task.CompletedTask);
            else
                await (GetInfo?.Invoke() ?? Task.CompletedTask);
        }
        [RelayCommand]
        private async Task SubButton2Async()
        {
            await (GetInfo?.Invoke() ?? Task.CompletedTask);
        }
    }
    /// <summary>
    /// Maps the top-level "packages" array of the search reply.
    /// </summary>
    public class SearchResult
    {
        [JsonProperty("packages")]
        public List<SearchPackage> Packages { get; set; } = [];
    }
    /// <summary>
    /// One search hit; the JSON key "packageName" maps to Name and "uploadTime" to Unix seconds.
    /// </summary>
    public class SearchPackage
    {
        [JsonProperty("version")]
        public CrossLangVersion Version { get; set; }
        [JsonProperty("packageName")]
        public string Name { get; set; } = "";
        [JsonProperty("license")]
        public string License { get; set; } = "";
        [JsonProperty("type")]
        public string Type { get; set; } = "";
        [JsonProperty("uploadTime")]
        public long UploadTime { get; set; }
        [JsonProperty("accountName")]
        public string AccountName { get; set; } = "";
        [JsonProperty("description")]
        public string Description { get; set; } = "";
    }
}
