/*
 * Runs two diagnostics that only log their outcome: whether the local COM service's registry key
 * exists, and whether a test file's signature validates. Neither method returns a value, so
 * results reach only the log, at Info or Warning level.
 */
using Milaren.LocalComServer.Abstractions;
using Milaren.Utilities.Util;

namespace Solnoto.Util
{
    internal class ComponentChecker : IComponentChecker
    {
        private const string LocalComServiceRegistryLocation = @"Software\Milaren\Milaren Local Com Service";
        private readonly ILocalComServerEnvironment localComServerEnvironment;
        private readonly SignatureValidator signatureValidator;

        public ComponentChecker(ILocalComServerEnvironment localComServerEnvironment, SignatureValidator signatureValidator)
        {
            this.localComServerEnvironment = localComServerEnvironment;
            this.signatureValidator = signatureValidator;
        }

        public void CheckComServerStatus()
        {
            // Only the key's presence is checked, not any values under it; a missing key is logged
            // as a warning instead of stopping startup.
            if (localComServerEnvironment.RegistryUtilities.CheckIfKeyExistsInAnyView(LocalComServiceRegistryLocation))
            {
                Logging.Info("Milaren Local Com Server is installed");
            }
            else
            {
                Logging.Warning("Milaren Local Com Server is not installed: browsers can't reach NorvaVia");
            }
        }

        public void CheckMicrosoftAzureRootCertificate()
        {
            // A failed validation is taken to mean the Microsoft root certificate may be missing.
            if (signatureValidator.CheckAzureTestFileSignature())
            {
                Logging.Info("Signature of the Azure test file is valid");
            }
            else
            {
                Logging.Warning("Signature of the Azure test file could not be validated: the Microsoft root certificate may be missing");
            }
        }
    }
}
