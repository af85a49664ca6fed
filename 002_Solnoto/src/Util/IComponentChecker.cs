using System.Security.Cryptography.X509Certificates;
using Solnoto.Com;
using Solnoto.SmartCard;
using Solnoto.Util;
using Milaren.Utilities.Logging;
using Milaren.Utilities.Util;
using NorvaVia.Properties;

namespace Solnoto.Util
{
    /// <summary>
    /// Interface to check common components
    /// </summary>
    public interface IComponentChecker
    {
        void CheckComServerStatus();

        void CheckMicrosoftAzureRootCertificate();
    }
}
