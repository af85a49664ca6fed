/*
 * Event data carrying a metric name and string fields. The constructor keeps the caller's
 * dictionary reference rather than copying it, and both properties stay settable.
 */
using System;
using System.Collections.Generic;

namespace Milaren.Utilities.CustomEventArgs
{
    public class MetricEventArgs : EventArgs
    {
        public MetricEventArgs(string metricName, Dictionary<string, string> metricData)
        {
            this.MetricName = metricName;
            this.MetricData = metricData;
        }

        public String MetricName { get; set; }
        public Dictionary<String, String> MetricData { get; set; }
    }
}
