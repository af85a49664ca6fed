/*
 * Creates metrics senders. SmartCardCommand and MilarenMessageHandler each build their own sender.
 */
using Milaren.Metrics.Reporter;

namespace Solnoto
{
    public interface IMetricsSenderBuilder
    {
        IMetricsSender Build();
    }
}
