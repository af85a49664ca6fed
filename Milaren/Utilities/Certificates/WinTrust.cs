/*
 * Declares the P/Invoke surface for the Windows WinVerifyTrustEx call, which checks a file's
 * Authenticode signature: native constants, enums whose values mirror the native ones, and
 * sequentially laid-out classes matching the native structures. WinTrustDataWrapper builds a
 * WINTRUST_FILE_INFO for a path, an optional CERT_STRONG_SIGN_PARA and a
 * WINTRUST_SIGNATURE_SETTINGS that points at it, copying each into CoTaskMem, then a WINTRUST_DATA
 * that holds those raw pointers. That WINTRUST_DATA is what NativeMethods.WinVerifyTrustEx takes.
 * The pointers are valid only until the wrapper is disposed or finalized, which frees the blocks.
 */
using System;
using System.Runtime.InteropServices;

namespace Milaren.Utilities.Certificates
{
    internal static class WinTrust
    {
        /// <summary>
        /// dwInfoChoice value telling the native side to read the pszOID member of
        /// CERT_STRONG_SIGN_PARA.
        /// </summary>
        internal const uint CERT_STRONG_SIGN_OID_INFO_CHOICE = 2;
        /// <summary>
        /// dwFlags bits for WINTRUST_SIGNATURE_SETTINGS: VERIFY_SPECIFIC checks the signature at
        /// dwIndex, and GET_SECONDARY_SIG_COUNT asks for cSecondarySigs to be filled in; together
        /// they give 3.
        /// </summary>
        internal const uint WSS_VERIFY_SPECIFIC = (0x00000001);
        internal const uint WSS_GET_SECONDARY_SIG_COUNT = (0x00000002);

        /// <summary>
        /// Shared by the DllImport below.
        /// </summary>
        private const string DLL = "wintrust.dll";

        internal static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        /// <summary>
        /// Action identifier of the form WinVerifyTrustEx's pgActionID parameter takes.
        /// </summary>
        internal static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");
        /// <summary>
        /// Default pszOID of CERT_STRONG_SIGN_PARA.
        /// </summary>
        internal static readonly string OID_CERT_STRONG_SIGN_SHA2 = "1.3.6.1.4.1.311.72.1.1";


        #region Data structures

        /// <summary>
        /// WINTRUST_DATA Structure.
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa388421.aspx
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal class WINTRUST_DATA
        {
            /// <summary>
            /// Computed from the managed layout so the native side receives the size of what is
            /// actually marshaled; the other structures here use the same pattern.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            internal uint cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
            internal IntPtr pPolicyCallbackData = IntPtr.Zero;
            internal IntPtr pSIPClientData = IntPtr.Zero;
            [MarshalAs(UnmanagedType.U4)]
            internal WinTrustDataUIChoice dwUIChoice = WinTrustDataUIChoice.WTD_UI_NONE;
            [MarshalAs(UnmanagedType.U4)]
            internal WinTrustDataRevocationChecks fdwRevocationChecks;
            [MarshalAs(UnmanagedType.U4)]
            internal WinTrustDataUnionChoice dwUnionChoice = WinTrustDataUnionChoice.WTD_CHOICE_FILE;
            internal IntPtr pFile = IntPtr.Zero;
            [MarshalAs(UnmanagedType.U4)]
            internal WinTrustDataStateAction dwStateAction;
            internal IntPtr hWVTStateData = IntPtr.Zero;
            internal IntPtr pwszURLReference = IntPtr.Zero;
            [MarshalAs(UnmanagedType.U4)]
            internal WinTrustDataProvFlags dwProvFlags = WinTrustDataProvFlags.WTD_SAFER_FLAG;
            [MarshalAs(UnmanagedType.U4)]
            internal WinTrustDataUIContext dwUIContext = WinTrustDataUIContext.WTD_UICONTEXT_INSTALL;
            /// <summary>
            /// WinTrustDataWrapper points this at its WINTRUST_SIGNATURE_SETTINGS block.
            /// </summary>
            internal IntPtr pSignatureSettings = IntPtr.Zero;
        }

        /// <summary>
        /// Each member is a distinct power of two, so any set of them can be OR-ed into
        /// dwProvFlags.
        /// </summary>
        [Flags]
        internal enum WinTrustDataProvFlags : uint
        {
            WTD_USE_IE4_TRUST_FLAG = 1,
            WTD_NO_IE4_CHAIN_FLAG = 2,
            WTD_NO_POLICY_USAGE_FLAG = 4,
            WTD_REVOCATION_CHECK_NONE = 16,
            WTD_REVOCATION_CHECK_END_CERT = 32,
            WTD_REVOCATION_CHECK_CHAIN = 64,
            WTD_REVOCATION_CHECK_CHAIN_EXCLUDE_ROOT = 128,
            WTD_SAFER_FLAG = 256,
            WTD_HASH_ONLY_FLAG = 512,
            WTD_USE_DEFAULT_OSVER_CHECK = 1024,
            WTD_LIFETIME_SIGNING_FLAG = 2048,
            WTD_CACHE_ONLY_URL_RETRIEVAL = 4096,
            WTD_DISABLE_MD2_MD4 = 8192,
            WTD_MOTW = 16384
        }

        internal enum WinTrustDataRevocationChecks : uint
        {
            WTD_REVOKE_NONE = 0,
            WTD_REVOKE_WHOLECHAIN = 1
        }

        internal enum WinTrustDataStateAction : uint
        {
            WTD_STATEACTION_IGNORE = 0,
            WTD_STATEACTION_VERIFY = 1,
            WTD_STATEACTION_CLOSE = 2,
            WTD_STATEACTION_AUTO_CACHE = 3,
            WTD_STATEACTION_AUTO_CACHE_FLUSH = 4
        }

        internal enum WinTrustDataUIChoice : uint
        {
            WTD_UI_ALL = 1,
            WTD_UI_NONE = 2,
            WTD_UI_NOBAD = 3,
            WTD_UI_NOGOOD = 4
        }

        internal enum WinTrustDataUIContext : uint
        {
            WTD_UICONTEXT_EXECUTE = 0,
            WTD_UICONTEXT_INSTALL = 1
        }

        internal enum WinTrustDataUnionChoice : uint
        {
            WTD_CHOICE_FILE = 1,
            WTD_CHOICE_CATALOG = 2,
            WTD_CHOICE_BLOB = 3,
            WTD_CHOICE_SIGNER = 4,
            WTD_CHOICE_CERT = 5
        }

        /// <summary>
        /// Backed by uint like WinVerifyTrustEx's return value, so the raw result can be cast to
        /// it; 0 is success and the rest are HRESULT-style codes.
        /// </summary>
        internal enum WinVerifyTrustResult : uint
        {
            ERROR_SUCCESS = 0,
            Success = ERROR_SUCCESS,
            TRUST_E_PROVIDER_UNKNOWN = 0x800B0001,
            TRUST_E_ACTION_UNKNOWN = 0x800B0002,
            TRUST_E_SUBJECT_FORM_UNKNOWN = 0x800B0003,
            TRUST_E_SUBJECT_NOT_TRUSTED = 0x800B0004,
        }

        /// <summary>
        /// WINTRUST_FILE_INFO Structure.
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa388230.aspx
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal class WINTRUST_FILE_INFO
        {
            [MarshalAs(UnmanagedType.U4)]
            internal uint cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string pcwszFilePath = string.Empty;
            internal IntPtr hFile = IntPtr.Zero;
            internal IntPtr pgKnownSubject = IntPtr.Zero;
        }

        /// <summary>
        /// CERT_STRONG_SIGN_PARA Structure
        /// https://learn.microsoft.com/en-us/windows/win32/api/wintrust/ns-wintrust-cert_strong_sign_para
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal class CERT_STRONG_SIGN_PARA
        {
            [MarshalAs(UnmanagedType.U4)]
            internal uint cbSize = (uint)Marshal.SizeOf(typeof(CERT_STRONG_SIGN_PARA));
            [MarshalAs(UnmanagedType.U4)]
            internal uint dwInfoChoice = CERT_STRONG_SIGN_OID_INFO_CHOICE;
            /// <summary>
            /// Marshaled as an ANSI string, unlike the UTF-16 path in WINTRUST_FILE_INFO.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            internal string pszOID = OID_CERT_STRONG_SIGN_SHA2;
        }

        /// <summary>
        /// WINTRUST_SIGNATURE_SETTINGS Structure
        /// https://learn.microsoft.com/en-us/windows/win32/api/wintrust/ns-wintrust-winsignature_settings
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal class WINTRUST_SIGNATURE_SETTINGS
        {
            [MarshalAs(UnmanagedType.U4)]
            internal uint cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_SIGNATURE_SETTINGS));
            /// <summary>
            /// With WSS_VERIFY_SPECIFIC set, index 0 selects the primary signature.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            internal uint dwIndex = 0;
            [MarshalAs(UnmanagedType.U4)]
            internal uint dwFlags = WSS_VERIFY_SPECIFIC | WSS_GET_SECONDARY_SIG_COUNT;
            /// <summary>
            /// Filled by the native call because WSS_GET_SECONDARY_SIG_COUNT is set;
            /// GetSignatureSettings reads it back.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            internal uint cSecondarySigs = 0;
            /// <summary>
            /// Written back by the native call; read through GetSignatureSettings.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            internal uint dwVerifiedSigIndex = 0;
            /// <summary>
            /// WinTrustDataWrapper sets this to its CERT_STRONG_SIGN_PARA block, or leaves it zero
            /// when it allocated none.
            /// </summary>
            internal IntPtr pCryptoPolicy = IntPtr.Zero;
        }

        #endregion

        /// <summary>
        /// WinTrust Wrapper class for Native marshaling of WinTrustData
        /// Necessary to wrap WinTrustData to avoid cleaning up memory twice
        /// Once when the data is cast to structure and the other when the data is marshalled
        /// </summary>
        internal class WinTrustDataWrapper : IDisposable
        {
            /// <summary>
            /// Holds raw pointers into the three blocks below, so it is usable only while they stay
            /// allocated.
            /// </summary>
            private WINTRUST_DATA winTrustData;
            /// <summary>
            /// Each of these pointers is owned by this wrapper and freed in Dispose; zero means
            /// nothing to free.
            /// </summary>
            private IntPtr pFile = IntPtr.Zero;
            private IntPtr pCryptoPolicy = IntPtr.Zero;
            private IntPtr pSignatureSettings = IntPtr.Zero;

            /// <summary>
            /// Order matters: the settings copy the policy pointer by value, so the policy block
            /// must exist before they are marshaled, and WINTRUST_DATA comes last because it takes
            /// the file and settings pointers. On OS version 6.1 no policy is allocated and the
            /// settings carry a zero pCryptoPolicy.
            /// </summary>
            internal WinTrustDataWrapper(string fileName)
            {
                WINTRUST_FILE_INFO wfi = new()
                {
                    pcwszFilePath = fileName
                };
                this.pFile = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
                // The block is freshly allocated and holds no old structure, so nothing is
                // released first.
                Marshal.StructureToPtr(wfi, this.pFile, false);

                // Only version 6.1 skips the policy; 6.2 or 10.0, for example, both allocate it.
                if (Environment.OSVersion.Version.Major != 6 || Environment.OSVersion.Version.Minor != 1)
                {
                    CERT_STRONG_SIGN_PARA cssp = new();
                    this.pCryptoPolicy = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(CERT_STRONG_SIGN_PARA)));
                    Marshal.StructureToPtr(cssp, this.pCryptoPolicy, false);
                }

                WINTRUST_SIGNATURE_SETTINGS wss = new()
                {
                    pCryptoPolicy = this.pCryptoPolicy
                };
                this.pSignatureSettings = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WINTRUST_SIGNATURE_SETTINGS)));
                Marshal.StructureToPtr(wss, this.pSignatureSettings, false);

                this.winTrustData = new WINTRUST_DATA
                {
                    pFile = this.pFile,
                    pSignatureSettings = this.pSignatureSettings
                };
            }

            /// <summary>
            /// Frees the unmanaged blocks even when the caller never disposes.
            /// </summary>
            ~WinTrustDataWrapper()
            {
                this.Dispose(false);
            }

            /// <summary>
            /// Explicit implementation, so it is reached only through IDisposable, for example by a
            /// using block.
            /// </summary>
            void IDisposable.Dispose()
            {
                this.Dispose(true);
            }

            /// <summary>
            /// Dispose
            /// </summary>
            internal void Dispose(bool disposing)
            {
                this.winTrustData = null;
                if (this.pFile != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(this.pFile);
                    this.pFile = IntPtr.Zero;
                }
                if (this.pCryptoPolicy != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(this.pCryptoPolicy);
                    this.pCryptoPolicy = IntPtr.Zero;
                }
                if (this.pSignatureSettings != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(this.pSignatureSettings);
                    this.pSignatureSettings = IntPtr.Zero;
                }
            }

            /// <summary>
            /// Returns the same instance on each call until Dispose, after which it returns null.
            /// </summary>
            internal WINTRUST_DATA GetWinTrustData()
            {
                return this.winTrustData;
            }

            /// <summary>
            /// Copies the unmanaged block into a new object, so it shows any values the native call
            /// wrote there; it needs the block, so call it before Dispose.
            /// </summary>
            internal WINTRUST_SIGNATURE_SETTINGS GetSignatureSettings()
            {
                WINTRUST_SIGNATURE_SETTINGS wss = new();
                Marshal.PtrToStructure(this.pSignatureSettings, wss);
                return wss;
            }
        }

        /// <summary>
        /// Locally defined native methods.
        /// Workaround for missing signatures for WinVerifyTrustEx in the WinTrust PInvoke
        /// </summary>
        internal static class NativeMethods
        {
            /// <summary>
            /// WinVerifyTrustEx Function
            /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa388208.aspx
            /// </summary>
            /// <param name="hwnd">Reserved and must be INVALID_HANDLE_VALUE.</param>
            /// <param name="pgActionID">Pointer to the GUID structure that identifies the action to be performed.
            /// This GUID is also passed to any state provider dynamic link library (DLL) used by WinVerifyTrustEx.</param>
            /// <param name="pWinTrustData">Pointer to a WINTRUST_DATA structure that contains information used by 
            /// the trust provider in verifying the request. For more information, see the WINTRUST_DATA topic.</param>
            /// <returns>Returns 0 if the function succeeds, or an error code if the function fails.</returns>
            [DllImport(DLL, EntryPoint = "WinVerifyTrustEx", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
            internal static extern uint WinVerifyTrustEx(
                [In] IntPtr hwnd,
                [In, MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID,
                [In] WINTRUST_DATA pWinTrustData);
        }
    }
}
