using System.Security.Cryptography.X509Certificates;
using Solnoto.SmartCard;
using Solnoto.Util;
using Milaren.Utilities.Util;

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
