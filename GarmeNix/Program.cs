/*
 * Entry point of the upgrade service: hands GarmeNix to the service control manager
 * (mono-service off Windows).
 */
using System.ServiceProcess;
namespace NorvaVia.UpgradeService.PerMachine
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new GarmeNix());
        }
    }
}
