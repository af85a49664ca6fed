/*
 * Describes the update manifest: deserializing the "win" object fills JsonTracks with raw values,
 * and the caller then fills Tracks by converting each value into a concrete UpgradeBase subtype.
 * GetCustomTrack and DefaultTrack read only Tracks, so they find nothing until that second step
 * has run.
 */
namespace NorvaVia.UpgradeService
{
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Solnoto;

    /// <summary>
    /// Base information of track.
    /// </summary>
    public abstract class UpgradeBase
    {
        [JsonProperty(PropertyName = "win_version")]
        public string Version { get; set; }

        public virtual string DownloadUrl { get; set; }

        public virtual string CheckSum { get; set; }

        [JsonProperty(PropertyName = "win_install_executable")]
        public string InstallExecutable { get; set; }

        /// <summary>
        /// A null or non-positive rollout is treated as 0 by the upgrade check, so no local rollout
        /// ID from 1 to 100 qualifies.
        /// </summary>
        [JsonProperty(PropertyName = "rollout")]
        public int? Rollout { get; set; }
    }

    /// <summary>
    /// Software track information
    /// </summary>
    public class UpgradeTracks
    {
        /// <summary>
        /// Last fallback track name, tried after the version track and any registry track.
        /// </summary>
        public static string FieldDefault = "default";

        public const string FieldOS = "win";

        /// <summary>
        /// Gets or sets tracks for upgrade
        /// </summary>
        [JsonProperty(PropertyName = "win")]
        public Dictionary<string, object> JsonTracks { get; set; }

        public UpgradeBase DefaultTrack { get => GetCustomTrack(FieldDefault); }

        public UpgradeBase GetCustomTrack(string trackName)
        {
            // A missing name, such as "5.2.1", returns null instead of throwing, letting the
            // caller move on to the next track name.
            if (this.Tracks != null && this.Tracks.ContainsKey(trackName))
            {
                return this.Tracks[trackName];
            }
            else
            {
                Logging.Warning("Track " + trackName + " not found");
                return null;
            }
        }

        /// <summary>
        /// Json ignored so NewtonSoft might not have to handle Type parsing.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, UpgradeBase> Tracks { get; set; } = new Dictionary<string, UpgradeBase>();
    }
}
