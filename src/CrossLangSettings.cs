using Newtonsoft.Json;
using System;

namespace CrossLangDevStudio
{
    /// <summary>
    /// User settings read from DevStudio/Settings.json in the CrossLang config directory.
    /// </summary>
    public class CrossLangSettings
    {
        /// <summary>
        /// Not saved. It is derived from PreferedProjectDirectory, or the
        /// Documents/CrossLangProjects folder, which is created on each access when used.
        /// </summary>
        [JsonIgnore]
        public string ProjectDirectory {
            get {
                if (!string.IsNullOrWhiteSpace(PreferedProjectDirectory)) {
                    return PreferedProjectDirectory;
                }
                string dflt = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify), "CrossLangProjects");
                System.IO.Directory.CreateDirectory(dflt);
                return dflt;
            }
        }
        /// <summary>
        /// The command to run instead of opening a terminal manually when running `crosslang run`.
        /// Leave as empty for automatic detection
        /// The command to run and its arguments are appended to it
        /// Note, no escaping of arguments is done
        /// </summary>
        [JsonProperty("prefered_terminal_command")]
        public string PreferedTerminalCommand { get; set; } = "";
        /// <summary>
        /// Empty or whitespace falls back to the default project folder under Documents.
        /// </summary>
        [JsonProperty("prefered_project_directory")]
        public string PreferedProjectDirectory { get; set; } = "";
    }
}
