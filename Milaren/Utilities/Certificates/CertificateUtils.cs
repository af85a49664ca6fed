/*
 * Reads a machine Group Policy registry value to report whether automatic root certificate updates
 * are on, checks a certificate's chain online for revocation, and verifies a file's Authenticode
 * signature. CheckSignature runs WinVerifyTrustEx first. Only when that passes and the file has no
 * secondary signatures does it load the signer certificate from the file. It accepts that
 * certificate at once if its public key matches either of two pinned keys. Otherwise it needs a
 * chain that builds, whose root key matches a pinned root key, and whose leaf carries both
 * required EKUs. The three public methods share no state and can be called in any order.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;

namespace Milaren.Utilities.Certificates
{
    public static class CertificateUtils
    {

        /// <summary>
        /// The key sits under HKLM, and the policy DWORD is the value named below.
        /// </summary>
        private const string AuthRootPolicyKeyPath = @"SOFTWARE\Policies\Microsoft\SystemCertificates\AuthRoot";
        private const string DisableRootAutoUpdateValueName = "DisableRootAutoUpdate";

        /// <summary>
        /// Checks the Group Policy registry key for Automatic Root Certificates Update.
        /// Returns false only when the policy is explicitly set to disable auto-updates (value 1).
        /// Returns true if the key/value doesn't exist (default Windows behavior is enabled)
        /// or is explicitly set to 0 (enabled).
        /// </summary>
        public static bool IsAutomaticRootCertificatesUpdateEnabled()
        {
            try
            {
                // OpenSubKey opens the key read-only and yields null when the key is absent, which
                // is handled next.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(AuthRootPolicyKeyPath))
                {
                    if (key == null)
                    {
                        return true; // No policy key — default enabled
                    }

                    object value = key.GetValue(DisableRootAutoUpdateValueName);
                    if (value == null)
                    {
                        return true; // Value not set — default enabled
                    }

                    // Any nonzero value counts as disabled, so 2 returns false just as 1 does. A
                    // string value that is not numeric makes Convert throw FormatException, which
                    // lands in the catch and returns true.
                    return Convert.ToInt32(value) == 0; // 0 = enabled, 1 = disabled
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, for a failure either in opening the key or
                // in converting the value.
                Solnoto.Logging.Warning($"Could not read Automatic Root Certificates Update policy: {ex.Message}");
                return true; // Fail open — don't block if we can't read the policy
            }
        }

        /// <summary>
        /// Returns true only when the chain fails to build and some element carries the Revoked
        /// status. Other failures, such as an untrusted root or an unreachable revocation server,
        /// also return false, so false does not prove the certificate is good.
        /// </summary>
        public static bool IsCertificateRevoked(X509Certificate2 certificate)
        {
            X509Chain chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
            // EntireChain makes revocation of the leaf, any intermediate or the root count.
            chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;

            bool isValid = chain.Build(certificate);

            // A Revoked status can only appear on a failed build, so a successful build skips the
            // scan.
            if (!isValid)
            {
                foreach (X509ChainElement element in chain.ChainElements)
                {
                    foreach (X509ChainStatus status in element.ChainElementStatus)
                    {
                        if (status.Status == X509ChainStatusFlags.Revoked)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public static bool CheckSignature(string filePath)
        {
            // A missing file is rejected before any native call is made.
            if (!File.Exists(filePath))
            {
                return false;
            }

            // Every return happens inside this using, so the wrapper's native trust data lives
            // until all checks finish.
            using (WinTrust.WinTrustDataWrapper dataWrapper = new WinTrust.WinTrustDataWrapper(filePath))
            {
                // INVALID_HANDLE_VALUE as the window handle asks WinVerifyTrust for no user
                // interface, and the generic verify v2 action applies the Authenticode policy.
                uint result = WinTrust.NativeMethods.WinVerifyTrustEx(
                                WinTrust.INVALID_HANDLE_VALUE,
                                WinTrust.WINTRUST_ACTION_GENERIC_VERIFY_V2,
                                dataWrapper.GetWinTrustData());

                // Any nonzero result, for example for an unsigned or untrusted file, falls to the
                // else and returns false.
                if (result == (uint)WinTrust.WinVerifyTrustResult.Success)
                {
                    // Pass if there are no secondary signers (PKCS#9)
                    if (dataWrapper.GetSignatureSettings().cSecondarySigs > 0)
                    {
                        // A file with extra nested signatures is rejected even though the trust
                        // check passed.
                        return false;
                    }

                    try
                    {
                        // On a signed file this constructor loads the signer certificate from the
                        // embedded signature; if it throws, the catch below returns false.
                        using (X509Certificate2 cert = new X509Certificate2(filePath))
                        {
                            // Some dlls will be signed by public key itself - instead of a certificate chain
                            string publicKey = cert.GetPublicKeyString();
                            // A match with either pinned key short-circuits, skipping the chain,
                            // root and EKU checks.
                            if (Constants.MILAREN_CERTIFICATE_PUBLIC_KEY == publicKey
                                || Constants.MILAREN_CERTIFICATE_BACKUP_PUBLIC_KEY == publicKey)
                            {
                                return true;
                            }

                            using (X509Chain xChain = new X509Chain())
                            {
                                // NOTE: Not sure why IgnoreNotTimeValid is required. Maybe something to do with how the file is
                                // cached in local machine - if it doesnt exist then it works without it?
                                xChain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid;
                                // Expiry errors are ignored. Any other chain error, including a
                                // revocation failure under the default online revocation mode,
                                // makes Build return false.
                                bool isChainBuilt = xChain.Build(cert);

                                // The last chain element is the root, and its public key string
                                // must equal the pinned root key exactly.
                                if (isChainBuilt)
                                {
                                    // Check root is microsoft
                                    if (xChain.ChainElements[xChain.ChainElements.Count - 1].Certificate.GetPublicKeyString()
                                        != Constants.MICROSOFT_ROOT_2020_PUBLIC_KEY)
                                    {
                                        Solnoto.Logging.Warning($"Root cert does not match known Microsoft root");
                                        return false;
                                    }

                                    // Check for Milaren EKU and Public Trust Identity Validation EKU
                                    bool hasMilarenSubscriberEKU = false;
                                    // The leaf's EKU extensions are scanned. Both OIDs must
                                    // appear, whether in one extension or spread across several.
                                    bool hasIdentityValidationEKU = false;

                                    foreach (X509Extension ext in cert.Extensions)
                                    {
                                        if (ext is X509EnhancedKeyUsageExtension enhancedKeyUsageExtension)
                                        {
                                            foreach (Oid oid in enhancedKeyUsageExtension.EnhancedKeyUsages)
                                            {
                                                // Microsoft's trusted signing ekus
                                                if (oid.Value == Constants.MILAREN_TRUSTED_SIGNING_SUBSCRIBER_EKU)
                                                {
                                                    hasMilarenSubscriberEKU = true;
                                                }
                                                else if (oid.Value == Constants.PUBLIC_TRUST_IDENTITY_VALIDATION_EKU)
                                                {
                                                    hasIdentityValidationEKU = true;
                                                }
                                            }
                                        }
                                    }

                                    // Each missing EKU is logged on its own before a single
                                    // rejection, so a certificate lacking both writes two
                                    // warnings.
                                    if (!hasMilarenSubscriberEKU)
                                    {
                                        Solnoto.Logging.Warning($"Cert does not contain Milaren Trusted Signing Subscriber EKU");
                                    }

                                    if (!hasIdentityValidationEKU)
                                    {
                                        Solnoto.Logging.Warning($"Cert does not contain Public Trust Identity Validation EKU");
                                    }

                                    if (!hasMilarenSubscriberEKU || !hasIdentityValidationEKU)
                                    {
                                        return false;
                                    }

                                    return true;
                                }
                                else
                                {
                                    Solnoto.Logging.Warning("Unable to verify certificate attributes using chain");
                                    return false;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // An exception from loading the certificate, building the chain or reading
                        // extensions means rejection, and nothing is logged.
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
