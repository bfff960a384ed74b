/*
 * Backs the new-project dialog: on construction it loads every installable project template found
 * under the configuration directory, then tracks the chosen template, project name and parent
 * folder. Picking a template proposes an unused folder name unless the user has typed one. OK
 * creates the folder and asks the shell to fill it from the template. OK and Cancel both close the
 * dialog through a NewProjectCloseMessage.
 */
using Avalonia.Media;
using Avalonia.Platform.Storage;
using System;
using System.IO;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CrossLangDevStudio.Messages;

namespace CrossLangDevStudio.ViewModels
{
    public partial class NewProjectDialogViewModel : ViewModelBase
    {
        public NewProjectDialogViewModel()
        {
            // Templates are installed as Templates/<name>/<name>.crvm, the layout
            // TemplatePackageManager lists and uninstalls.
            foreach (string configFile in Directory.EnumerateFiles(Path.Combine(CrossLangShell.CrossLangConfigDirectory, "Templates"), "*.crvm", SearchOption.AllDirectories))
            {
                // A fresh CrossLangFile per template, so a failed load cannot leave state behind
                // for the next file.
                CrossLangFile file = new CrossLangFile();
                try
                {
                    file.Load(configFile);
                    CrossLangTemplates.Add(new CrossLangTemplate(Path.GetFileNameWithoutExtension(configFile), file));
                }
                catch (Exception ex)
                {
                    // A template that fails to load is logged and left out of the list; the rest
                    // still load.
                    Console.WriteLine(ex);
                }
            }
        }

        // Properties
        private bool updated;
        public string Name
        {
            get => _name;
            set
            {
                // Marks the name as chosen by the user, which stops SelectProjectType from
                // overwriting it.
                updated = true;
                SetProperty(ref _name, value);
            }
        }
        private CrossLangTemplate? _template;
        public CrossLangTemplate? SelectedTemplate
        {
            get => _template;
            set
            {
                    SetProperty(ref _template, value);
                    if(value != null)
                    {
                        SelectProjectType(value.Name);
                    }
            }
        }
        /// <summary>
        /// Proposes the first name of the form template-name-without-spaces plus counter that is
        /// not yet a folder under ParentDirectory. For example, "Console App" gives "ConsoleApp1",
        /// or "ConsoleApp2" if that folder exists. A later change to ParentDirectory does not
        /// recompute the name.
        /// </summary>
        private void SelectProjectType(string name)
        {
            if (updated) return;
            string baseName = name.Replace(" ", "");
            for (int count = 1; count < int.MaxValue; ++count)
            {
                string projectName = $"{baseName}{count}";
                if (!Directory.Exists(Path.Combine(ParentDirectory, projectName)))
                {
                    Name = projectName;
                    // Assigning Name set the flag, so it is cleared again. Otherwise a generated
                    // name would count as typed, and choosing another template would no longer
                    // rename it.
                    updated = false;
                    break;
                }
            }
        }
        public ObservableCollection<CrossLangTemplate> CrossLangTemplates { get; set; } = new ObservableCollection<CrossLangTemplate>();
        private string _name = "";
        [ObservableProperty]
        private string _parentDirectory = CrossLangShell.Settings.ProjectDirectory;

        [RelayCommand]
        public async Task BrowseAsync()
        {
            // The window comes from whoever answers GetWindowMessage, because the storage provider
            // lives on the top-level window.
            var topLevel = await WeakReferenceMessenger.Default.Send<GetWindowMessage>();
            var folders = await topLevel.StorageProvider.OpenFolderPickerAsync(new Avalonia.Platform.Storage.FolderPickerOpenOptions()
            { Title = "Pick Project Parent Folder"});
            if (folders.Count > 0)
            {
                // A picked folder with no local path, such as a non-file storage item, leaves
                // ParentDirectory unchanged.
                string? folder = folders[0].TryGetLocalPath();
                if(!string.IsNullOrWhiteSpace(folder))
                {
                    ParentDirectory = folder;
                }
            }
        }

        [RelayCommand]
        private void OK()
        {
            if (SelectedTemplate != null && !string.IsNullOrWhiteSpace(Name) && !string.IsNullOrWhiteSpace(ParentDirectory))
            {
                string projectDir = Path.Combine(ParentDirectory, Name);
                // The directory is created before CreateProject runs. If creation fails, the
                // dialog stays open and the folder is kept.
                Directory.CreateDirectory(projectDir);
                if (CrossLangShell.CreateProject(SelectedTemplate.TemplateName, projectDir))
                {
                    WeakReferenceMessenger.Default.Send(new NewProjectCloseMessage(projectDir));
                }
            }
        }

        [RelayCommand]
        private void Cancel()
        {
            // A null path tells the receiver that no project was created.
            WeakReferenceMessenger.Default.Send(new NewProjectCloseMessage(null));
        }
    }


    public partial class CrossLangTemplate : ObservableObject
    {
        [ObservableProperty]
        private string _name;

        [ObservableProperty]
        private IImage _icon;

        /// <summary>
        /// The template's file name without extension, which CreateProject needs. Name holds the
        /// display name from the file.
        /// </summary>
        public string TemplateName;
        public CrossLangTemplate(string name, CrossLangFile file)
        {
            _name = file.GetPrettyName();
            _icon = file.GetIcon();
            TemplateName = name;
        }
    }
}
