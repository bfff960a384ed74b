/*
 * Maps a project configuration JSON object onto properties by the snake_case keys in the
 * attributes. The collections and the info object start non-null, so a document without those keys
 * still yields empty values, while name, version and icon stay null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace CrossLangDevStudio
{
    public class CrossLangConfig
    {
        [JsonProperty("name")]
        public string? Name { get; set; }

        [JsonProperty("version")]
        public CrossLangVersion? Version { get; set; }

        [JsonProperty("icon")]
        public string? Icon { get; set; }

        [JsonProperty("dependencies")]
        public List<CrossLangDependency> Dependencies { get; set; } = new List<CrossLangDependency>();

        [JsonProperty("info")]
        public CrossLangInfo Info { get; set; } = new CrossLangInfo();

        [JsonProperty("project_dependencies")]
        public List<string> ProjectDependencies { get; set; } = new List<string>();
    }
}
