/*
 * Builds a metric from an exception: the component, the exception's full type name and its
 * ToString text. Json.NET writes the private properties through their JsonProperty attributes.
 */
using Milaren.Metrics.Reporter.Metrics;
using Milaren.Utilities;
using Newtonsoft.Json;
using System;

namespace Milaren.Metrics.Reporter.Events
{
    /// <summary>
    /// An exception that a component caught while handling a request.
    /// </summary>
    public class ExceptionMetric : Metric
    {
        public ExceptionMetric(MilarenComponent.Components component, Exception exception)
        {
            this.Component = component;
            this.ExceptionType = exception.GetType().FullName;
            // ToString includes the message, the inner exceptions and the stack trace.
            this.Detail = exception.ToString();
        }

        [JsonProperty("component")]
        private MilarenComponent.Components Component { get; }

        [JsonProperty("exception_type")]
        private string ExceptionType { get; }

        [JsonProperty("detail")]
        private string Detail { get; }
    }
}
