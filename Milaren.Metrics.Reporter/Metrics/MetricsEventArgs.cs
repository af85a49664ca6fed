using System;

namespace Milaren.Metrics.Reporter.Metrics
{
    /// <summary>
    /// The arguments of an event that asks for a metric to be sent.
    /// </summary>
    public class MetricsEventArgs : EventArgs
    {
    }
}
