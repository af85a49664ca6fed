using Newtonsoft.Json;
using System;

namespace Milaren.FileSharing
{
    /// <summary>
    /// This class representation for the User events response
    /// </summary>
    public class UserEvents : EventArgs
    {
        /// <summary>
        /// The data in "chunk" has to be requested again after a period, typically 60 seconds. 
        /// When no new events are available, an empty chunk will be retrieved.
        /// </summary>
        [JsonProperty(PropertyName = "chunk_size")]
        public int ChunkSize { get; set; }

        /// <summary>
        /// If there is more data available, this flag will be true 
        /// and the client will want to immediately request another chunk using the incoming "next_stream_position" field.
        /// </summary>
        [JsonProperty(PropertyName = "next_stream_position")]
        public string NextStreamPosition { get; set; }

        /// <summary>
        /// All events that were triggered since the requested position
        /// </summary>
        [JsonProperty(PropertyName = "entries")]
        public UserEventsEntries[] Entries { get; set; }
    }

    public class UserEventsEntries
    {
        /// <summary>
        /// The type of event that occurred
        /// </summary>
        [JsonProperty(PropertyName = "event_type")]
        public string EventType { get; set; }

        /// <summary>
        /// ID used to uniquely identify this event entry
        /// </summary>
        [JsonProperty(PropertyName = "event_id")]
        public string EventId { get; set; }

        /// <summary>
        /// The object that triggered this event. This is the item that was edited, version was promoted, 
        /// collaboration was added, lock was created, lock was removed, etc.
        /// </summary>
        [JsonProperty(PropertyName = "source")]
        public UserEventsEntriesSource Source { get; set; }
    }

    public class UserEventsEntriesSource
    {
        /// <summary>
        /// the file that triggered this event
        /// </summary>
        [JsonProperty(PropertyName = "file")]
        public UserEventsEntriesSourceFile File { get; set; }
    }

    public class UserEventsEntriesSourceFile
    {
        /// <summary>
        /// The id of the file that triggered the event
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
    }

    /// <summary>
    /// This class representation for the Long Poll messags
    /// </summary>
    public class LongPollResponse
    {
        /// <summary>
        /// The version number for this message
        /// </summary>
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        /// <summary>
        /// The service that generated the message
        /// This can be either: event_stream, transaction_log
        /// </summary>
        [JsonProperty(PropertyName = "source")]
        public string Source { get; set; }

        /// <summary>
        /// A description of the message that is sent
        /// </summary>
        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// This class representation for the upload preflight response
    /// </summary>
    public class MilarenPreflight
    {
        /// <summary>
        /// new file upload url
        /// </summary>
        [JsonProperty(PropertyName = "upload_url")]
        public string UploadUrl { get; set; }

        /// <summary>
        /// new file upload token
        /// </summary>
        [JsonProperty(PropertyName = "upload_token")]
        public string UploadToken { get; set; }

        /// <summary>
        /// download url for new file
        /// </summary>
        [JsonProperty(PropertyName = "download_url")]
        public string DownloadUrl { get; set; }
    }

    /// <summary>
    /// Upgrade available definitions
    /// </summary>
    public class MilarenUpgradeResponse
    {
        public const string FieldTotalCount = "total_count";
        public const string FieldEntries = "entries";

        [JsonProperty(PropertyName = FieldTotalCount)]
        public int Count { get; set; }

        [JsonProperty(PropertyName = FieldEntries)]
        public MilarenUpgradeTracks[] Entries { get; set; }
    }

    /// <summary>
    /// Track definitions
    /// </summary>
    public class MilarenUpgradeTracks
    {
        public const string FieldDefault = "default";
        public const string FieldVersions = "versions";

        [JsonProperty(PropertyName = FieldVersions)]
        public System.Collections.Generic.Dictionary<string, MilarenUpgrade> Tracks { private get; set; }

        public bool HasTracks(string track)
        {
            return Tracks != null && Tracks.ContainsKey(track);
        }

        public MilarenUpgrade DefaultTrack
        {
            get
            {
                return GetTrack(FieldDefault);
            }
        }

        public MilarenUpgrade GetTrack(string track)
        {
            return Tracks[track];
        }
    }

    /// <summary>
    /// Upgrade definitions
    /// </summary>
    public class MilarenUpgrade
    {
        public const string FieldVersion = "version_name";
        public const string FieldDownloadUrl = "download_url";
        public const string FieldChecksum = "checksum";
        public const string FieldCustomMetadata = "custom_metadata";
        public const string FieldRollout = "rollout";

        [JsonProperty(PropertyName = FieldVersion)]
        public string Version { get; set; }

        [JsonProperty(PropertyName = FieldDownloadUrl)]
        public string DownloadUrl { get; set; }

        [JsonProperty(PropertyName = FieldChecksum)]
        public string CheckSum { get; set; }

        [JsonProperty(PropertyName = FieldCustomMetadata)]
        public MilarenUpgradeCustomMetadata CustomMetadata { get; set; }

        [JsonProperty(PropertyName = FieldRollout)]
        public int? Roullout { get; set; }
    }

    /// <summary>
    /// Upgrade custom metadata definitions
    /// </summary>
    public class MilarenUpgradeCustomMetadata
    {
        public const string FieldInstallExecutable = "install_executable";

        [JsonProperty(PropertyName = FieldInstallExecutable)]
        public string InstallExecutable { get; set; }
    }
}
