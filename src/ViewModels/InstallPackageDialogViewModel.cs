/*
 * Backs a dialog for choosing which version of a named package to install. The constructor starts
 * a background request to the package server for that package's versions. On a successful reply it
 * fills Versions on the UI thread and selects the first entry. The Install and Cancel commands
 * answer through the default weak-reference messenger with an InstallPackageResponseMessage that
 * holds the chosen version or null.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CrossLangDevStudio.Messages;
using Newtonsoft.Json;
using Tabalonia;

namespace CrossLangDevStudio.ViewModels;

public partial class InstallPackageDialogViewModel : ViewModelBase
{
    public partial class VersionObject : ObservableObject
    {
        private CrossLangVersion version;

        /// <summary>
        /// The toolkit generates the bound Text property from this field, which is set once as
        /// "&lt;version&gt; at &lt;short local date&gt;".
        /// </summary>
        [ObservableProperty]
        private string _text;

        public VersionObject(CrossLangVersion version, DateTime date)
        {
            this.version = version;

            this._text = $"{this.version} at {date.ToShortDateString()}";
        }

        public CrossLangVersion Version
        {
            get => version;
        }
    }

    public InstallPackageDialogViewModel(InstallPackageMessage msg)
    {
        Message = msg;

        Task.Run(async () => {
            // Trailing slashes are trimmed from the server so the path joins with a single '/',
            // and the name is URL-encoded as a query value.
            string resp = await Message.Client.GetStringAsync(msg.Server.TrimEnd('/') + "/api/v1/versions?name=" + System.Web.HttpUtility.UrlEncode(msg.Name));

            if (!String.IsNullOrWhiteSpace(resp))
            {
                var jsoned = JsonConvert.DeserializeObject<VersionsMessage>(resp);

                // An empty reply, a null parse result or Success false leaves the list empty, so
                // Install later sends nothing.
                if (jsoned != null && jsoned.Success)
                {
                    // The list is bound to the dialog's ComboBox, so it changes on the UI thread.
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        foreach (var vermsg in jsoned.Versions)
                        {
                            Versions.Add(vermsg.ToObject());
                        }

                        // The first returned version is selected by default. VersionIndex is 0
                        // already and the ComboBox dropped its selection while the list was empty,
                        // so the index changes for the ComboBox to take it again. If the list is
                        // empty, index 0 is never valid.
                        VersionIndex = -1;
                        VersionIndex = 0;
                    });
                }
            }
        });
    }

    public InstallPackageMessage Message { get; }

    public class VersionsMessage
    {
        public class VersionMessage
        {
            [JsonProperty("version")]
            public CrossLangVersion Version { get; set; }

            [JsonProperty("uploadTime")]
            public long UploadTime { get; set; }

            public VersionObject ToObject()
            {
                // UploadTime is read as Unix seconds and shown in local time.
                return new VersionObject(Version, DateTimeOffset.FromUnixTimeSeconds(UploadTime).LocalDateTime);
            }
        }

        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("versions")]
        public List<VersionMessage> Versions { get; set; } = [];
    }

    public ObservableCollection<VersionObject> Versions { get; } = [];

    [ObservableProperty]
    private int _versionIndex;

    [RelayCommand]
    private void Install()
    {
        
        // While no versions have loaded, index 0 fails this check and no response is sent.
        if (VersionIndex < Versions.Count)
        {
            WeakReferenceMessenger.Default.Send(new InstallPackageResponseMessage(Versions[VersionIndex].Version));
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        // A null version is the cancel answer, which sets it apart from any chosen version.
        WeakReferenceMessenger.Default.Send(new InstallPackageResponseMessage(null));
    }
}
