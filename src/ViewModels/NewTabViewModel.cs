/*
 * Runs the actions of a "new" tab inside the current project: make a folder, make an empty file,
 * or download a URL to a file. Each path is FilePath joined onto
 * MainWindowViewModel.CurrentProject. On success each action refreshes the main window's listing
 * and removes this tab from TabItems. CreateFile then also opens the new file.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO;

namespace CrossLangDevStudio.ViewModels
{
    public class RecoveryConfig
    {
        public string ProjectDirectory { get; set; } = "";
        public DateTime Date {  get; set; }
        public bool HasRecovery { get; set; }
    }
    public partial class NewTabViewModel : ViewModelBase
    {
        MainWindowViewModel mainWindowViewModel;
        /// <summary>
        /// The tab this view model removes from TabItems once an action has succeeded.
        /// </summary>
        TabItemViewModel tab;
        public NewTabViewModel(MainWindowViewModel mainWindowViewModel, TabItemViewModel tab)
        {
            this.mainWindowViewModel = mainWindowViewModel;
            this.tab = tab;
        }

        [ObservableProperty]
        private string _filePath = "src/";
        [ObservableProperty]
        private decimal _progress = 0m;
        [ObservableProperty]
        private string _url = "";

        [RelayCommand]
        private void CreateDirectory()
        {
            if (!string.IsNullOrWhiteSpace(FilePath))
            {
                // A relative FilePath is taken under the project. A rooted one replaces the
                // project path, because Path.Combine returns the rooted argument.
                Directory.CreateDirectory(Path.Combine(mainWindowViewModel.CurrentProject, FilePath));

                mainWindowViewModel.RefreshListing();
                mainWindowViewModel.TabItems.Remove(tab);
            }
        }

        [RelayCommand]
        private void CreateFile()
        {
            if(!string.IsNullOrWhiteSpace(FilePath))
            {
                string file = Path.Combine(mainWindowViewModel.CurrentProject, FilePath);
                // An existing file at this path is truncated to empty.
                File.WriteAllText(file, "");

                mainWindowViewModel.RefreshListing();
                mainWindowViewModel.TabItems.Remove(tab);
                // The tab is removed before the file opens, so the editor tab appears in its
                // place.
                mainWindowViewModel.OpenFile(file);
            }
        }

        [RelayCommand]
        private async Task DownloadFileAsync()
        {
            // Set once File.Create has replaced whatever was at the path.
            bool created = false;
            try
            {
                                HttpResponseMessage response = await mainWindowViewModel.Client.GetAsync(Url);
                                long length = 0;
                                long offset = 0;
                                // Progress runs from 0 to 1 as a fraction of bytes received.
                                Progress = 0;

                                if(response.IsSuccessStatusCode)
                                {
                                    using FileStream destStrm = File.Create(Path.Combine(mainWindowViewModel.CurrentProject, FilePath));
                                    created = true;
                                    // Without a Content-Length there is no total to divide by, so
                                    // the else branch copies in one step and Progress jumps
                                    // straight to 1.
                                    if(response.Content.Headers.ContentLength.HasValue)
                                    {
                                        length = response.Content.Headers.ContentLength.Value;
                                        byte[] buf = new byte[1024];
                                        int read = 0;
                    
                                        using Stream src = await response.Content.ReadAsStreamAsync();
                                        do
                                        {
                                            // A read of 0 marks the end of the stream. Writing
                                            // those 0 bytes does nothing, and the loop then exits.
                                            read = await src.ReadAsync(buf);
                                            await destStrm.WriteAsync(buf, 0, read);
                                            offset += read;
                                            if(length > 0)
                                            {
                                                // For example, a 2048-byte body gives 0.5 after the
                                                // first 1024-byte read and 1 after the second.
                                                Progress = (decimal)offset / length;
                                            }
                                        } while (0 != read);
                                    }
                                    else
                                    {
                                        await response.Content.CopyToAsync(destStrm);
                                    }

                                    Progress = 1;
                                    mainWindowViewModel.RefreshListing();
                                    mainWindowViewModel.TabItems.Remove(tab);
                                }
                                else
                                {
                                    // A non-success status is routed into the catch below. No file
                                    // is created in this case.
                                    throw new Exception();
                                }
            }
            catch (Exception)
            {
                // Removes the partial file that this download created. A failed request leaves the
                // path as it was.
                if (created)
                    File.Delete(Path.Combine(mainWindowViewModel.CurrentProject, FilePath));
                // The failure shows in the Url text itself, and the tab stays open.
                Url = "FAILED: " + Url;
            }
        }
    }
}
