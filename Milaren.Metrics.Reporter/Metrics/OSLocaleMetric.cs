/*
 * Records the machine's installed UI language and the current thread's UI language, with the
 * installation type, when it is built. The caller sets the result and user fields afterwards, and
 * Data turns all of them into name/value strings, leaving out those still null.
 */
using Newtonsoft.Json;
using System.Globalization;

namespace Milaren.Metrics.Reporter.Metrics
{
    /// <summary>
    /// The locale of the system and of the user interface, with the user it was seen for.
    /// </summary>
    public class OSLocaleMetric : Metric
    {
        public OSLocaleMetric(InstalationTypes installationType)
        {
            this.InstallationType = installationType;
            this.OsLocale = CultureInfo.InstalledUICulture.Name;
            this.UiLocale = CultureInfo.CurrentUICulture.Name;
        }

        [JsonProperty("installation_type")]
        private InstalationTypes InstallationType { get; }

        [JsonProperty("os_locale")]
        private string OsLocale { get; }

        [JsonProperty("ui_locale")]
        private string UiLocale { get; }

        /// <summary>
        /// Non-nullable, so it is always sent; left unset it reads Success, the first member.
        /// </summary>
        [JsonProperty("result")]
        public Results Result { get; set; }

        [JsonProperty("result_description")]
        public string ResultDescription { get; set; }

        [JsonProperty("user_id")]
        public string UserId { get; set; }

        [JsonProperty("enterprise_id")]
        public string EnterpriseId { get; set; }
    }
}
