/*
 * Fixes the shared pipe server starter to per-machine mode.
 */
namespace NorvaVia.Services.PerMachine
{
    using Abstractions;

    public class PipeServerStarter : Common.PipeServerStarter
    {
        /// <summary>
        /// Forwards the factory unchanged to the base starter, adding only the mode flag.
        /// </summary>
        public PipeServerStarter(IPipeServerFactory pipeServerFactory)
            : base(pipeServerFactory, perMachine: true)
        {
        }
    }
}
