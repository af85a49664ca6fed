/*
 * Captures a crash under the "plugins_crashes" category instead of the default, with the component
 * name, the crash time and the exception text.
 */
using Milaren.Metrics.Reporter.Metrics;
using Newtonsoft.Json;
using System;

namespace Milaren.Metrics.Reporter
{
    /// <summary>
    /// A crash: the exception that ended the component.
    /// </summary>
    public class UnhandledExceptionMetric : Metric
    {
        public UnhandledExceptionMetric(string component, Exception exception) : base("plugins_crashes")
        {
            this.Component = component;
            this.CrashTime = ((long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds).ToString();
            // exception must not be null; a null StackTrace, as for an exception never thrown,
            // concatenates as empty, giving "message - ".
            this.Detail = exception.Message + " - " + exception.StackTrace;
        }

        [JsonProperty("component")]
        private string Component { get; }

        [JsonProperty("crash_time")]
        private string CrashTime { get; }

        [JsonProperty("detail")]
        private string Detail { get; }
    }
}
