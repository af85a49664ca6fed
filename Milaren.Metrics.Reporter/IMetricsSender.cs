using System.Collections.Generic;
using System.Threading.Tasks;

namespace Milaren.Metrics.Reporter
{
    /// <summary>
    /// Records metrics so that a started <see cref="MetricsSender"/> sends them to the metrics endpoint.
    /// </summary>
    public interface IMetricsSender
    {
        Task RecordSingleMetricAsync(string metricName, Dictionary<string, string> metricData);
    }
}
