using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace TorvoLix.Models
{
    /// <summary>
    /// The versions the update server offers, and the ones installed (GameData\Manifest.json).
    /// </summary>
    public class Manifest
    {
        public string AppVersion { get; set; }

        [JsonIgnore]
        public Version Version => Version.TryParse(AppVersion, out var version) ? version : new Version(0, 0);

        public int DescriptionsVersion { get; set; }

        /// <summary>
        /// The version of each game definition, keyed by its file name (GameInfo.Json).
        /// </summary>
        public Dictionary<string, int> DefinitionVersions { get; set; } = new Dictionary<string, int>();
    }
}
