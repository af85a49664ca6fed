namespace NorvaVia.UpgradeService
{
    using Newtonsoft.Json;

    /// <summary>
    /// Track information of the NorvaVia upgrade as the manifest holds it.
    /// </summary>
    public class Upgrade : UpgradeBase
    {
        [JsonProperty(PropertyName = "win_download_url")]
        public override string DownloadUrl { get; set; }

        [JsonProperty(PropertyName = "win_checksum")]
        public override string CheckSum { get; set; }
    }
}
