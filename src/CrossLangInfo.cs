using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CrossLangDevStudio
{
    /// <summary>
    /// Represents an CrossLang Project
    /// </summary>
    public class CrossLangInfo
    {
        /// <summary>
        /// The maintainer of this project
        /// </summary>
        [JsonProperty("maintainer")]
        public string Maintainer { get; set; }
        /// <summary>
        /// The type of project
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }
        /// <summary>
        /// The project's source repository
        /// </summary>
        [JsonProperty("repo")]
        public string Repository { get; set; }
        /// <summary>
        /// The project's website
        /// </summary>
        [JsonProperty("homepage")]
        public string HomePage { get; set; }
        /// <summary>
        /// The project's license
        /// </summary>
        [JsonProperty("license")]
        public string License { get; set; }
        /// <summary>
        /// A description of the project
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }
        /// <summary>
        /// The machine name of the project
        /// </summary>
        [JsonProperty("short_name")]
        public string ShortName { get; set; }
        /// <summary>
        /// The executable name of the project if the project includes an executable
        /// </summary>
        public string ToolName { get; set; }
        /// <summary>
        /// The proper name of the project
        /// </summary>
        [JsonProperty("short_name_pretty")]
        public string ShortNamePretty { get; set; }
        /// <summary>
        /// Files that are not templated
        /// </summary>
        [JsonProperty("template_project_dependencies")]
        public JToken TemplateDependencies { get; set; }
        /// <summary>
        /// Information about this template
        /// </summary>
        [JsonProperty("template_info")]
        public JToken TemplateInfo { get; set; }
        /// <summary>
        /// Files that are not pure text
        /// </summary>
        [JsonProperty("template_extra_text_ftles")]
        public JToken TemplateExtraTextFiles { get; set; }
        /// <summary>
        /// Files to purposefully ignore
        /// </summary>
        [JsonProperty("template_ignored_files")]
        public JToken TemplateIgnoredFiles { get; set; }
    }

    /// <summary>
    /// Represents a packages dependency
    /// </summary>
    public class CrossLangDependency
    {
        /// <summary>
        /// The package version
        /// </summary>
        [JsonProperty("version")]
        public CrossLangVersion Version { get; set; }
        /// <summary>
        /// The package name
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; } = "";
    }
}
