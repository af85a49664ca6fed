/*
 * Lists the per-machine service types in a fixed order: status logger, pipe server, then metrics.
 * GetServices returns the same array instance on every call, so any change a caller makes to it
 * persists.
 */
using NorvaVia.Abstractions;
using NorvaVia.Services.Common;
using System;
using System.Collections.Generic;

namespace NorvaVia.Services.PerMachine
{
    public class ServicesPerMachine : IServices
    {
        private Type[] services;

        public ServicesPerMachine()
        {
            services = new Type[]
            {
                typeof(LocalComServerServiceStatusLogger),
                typeof(PipeServerStarter),
                typeof(MetricsService),
            };
        }

        public Type[] GetServices()
        {
            return services;
        }
    }
}
