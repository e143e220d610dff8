/*
 * Types for update checks. UpdateManifest is the published JSON that describes the newest release.
 * UpdatePromptState is the JSON file that records the last version offered to the user.
 * UpdateCheckResult is the in-memory outcome that UpdateService returns.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Jalvavia.AddIn.Models
{
    [DataContract]
    public sealed class UpdateManifest
    {
        [DataMember(Name = "version")]
        public string Version { get; set; } = string.Empty;

        [DataMember(Name = "releaseDate")]
        public string ReleaseDate { get; set; } = string.Empty;

        [DataMember(Name = "mandatory")]
        public bool Mandatory { get; set; }

        [DataMember(Name = "downloadUrl")]
        public string DownloadUrl { get; set; } = string.Empty;

        [DataMember(Name = "notes")]
        public List<string> Notes { get; set; } = new List<string>();
    }

    [DataContract]
    public sealed class UpdatePromptState
    {
        [DataMember(Name = "lastPromptedVersion")]
        public string LastPromptedVersion { get; set; } = string.Empty;
    }

    public sealed class UpdateCheckResult
    {
        public string CurrentVersion { get; set; } = string.Empty;
        public bool IsUpdateAvailable { get; set; }
        public bool ShouldPrompt { get; set; }
        /// <summary>
        /// Set once the manifest fetch returns, even when the manifest is then judged empty; it
        /// stays null if the fetch throws.
        /// </summary>
        public UpdateManifest Manifest { get; set; }
        public string ErrorMessage { get; set; } = string.Empty;
    }
}
