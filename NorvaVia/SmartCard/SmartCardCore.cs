/*
 * Wraps the native smart card library through P/Invoke. ListIdentities, SupportedAlgorithms and
 * SignHash each call the matching export, turn any non-Success NativeResult into a
 * NativeResultException, and log the outcome. EnableNativeLoggingAndMetrics registers managed
 * callbacks so the native side can forward its log lines into Logging and its metric events into a
 * recorder supplied by the caller. The callback delegates and the recorder sit in static fields
 * shared by every caller, so a later call to EnableNativeLoggingAndMetrics replaces the earlier
 * registration.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Milaren.Metrics.Reporter.Metrics;

namespace Solnoto.SmartCard
{
    public static class SmartCardCore
    {
        private const string SmartCardCoreDLLPath = "Milaren.SmartCard.Core.dll";

        /// <summary>
        /// Holding the delegate in a static field keeps it reachable, so the garbage collector does
        /// not collect it while native code still holds the function pointer made from it.
        /// </summary>
        private static LogCallback logCallback;

        private static MetricCallback metricCallback;

        /// <summary>
        /// Target of OnMetricCallback; set in EnableNativeLoggingAndMetrics before the metric
        /// callback is registered.
        /// </summary>
        private static Action<Metric> recordMetric;

        public static NativeIdentity[] ListIdentities()
        {
            Logging.Debug("Listing identities");

            int size;
            NativeIdentity[] nativeIdentities;
            // The marshaller uses size (SizeParamIndex = 0) to build the managed array, so the
            // array's own Length is what gets logged and returned.
            var result = NativeMethods.ListIdentities(out size, out nativeIdentities);

            // On failure nothing is logged here; the exception carries the result code to the
            // caller.
            if (!result.Success())
            {
                throw new NativeResultException(result);
            }

            Logging.Info($"Read {nativeIdentities.Length} identities from the smart card");

            return nativeIdentities;
        }

        public static NativeAlgorithm[] SupportedAlgorithms()
        {
            Logging.Debug("Listing supported algorithms");

            int size;
            NativeAlgorithm[] nativealgorithms;
            var result = NativeMethods.SupportedAlgorithms(out size, out nativealgorithms);

            if (!result.Success())
            {
                throw new NativeResultException(result);
            }

            Logging.Info($"Read {nativealgorithms.Length} supported algorithms from the smart card");

            return nativealgorithms;
        }

        public static string SignHash(string identityID, string hash, string hashAlgorithm)
        {
            Logging.Debug($"Signing hash {hash} for identity {identityID} with {hashAlgorithm} algorithm");

            string signedHash;
            // The native side allocates the output string, which is marshalled back as UTF-16
            // (LPWStr).
            var result = NativeMethods.SignHash(identityID, hash, hashAlgorithm, out signedHash);

            if (!result.Success())
            {
                throw new NativeResultException(result);
            }

            Logging.Info("Hash successfully signed");

            return signedHash;
        }

        /// <summary>
        /// Registers the log callback first, then the metric callback. A failure in either, such as
        /// a missing DLL or entry point, is logged and swallowed, so the caller continues without
        /// native logging or metrics.
        /// </summary>
        public static void EnableNativeLoggingAndMetrics(Action<Metric> recordMetric)
        {
            Logging.Debug("Enabling native logging and metrics");

            try
            {
                logCallback = OnLogCallback;
                NativeMethods.RegisterLogCallback(logCallback);

                // The recorder is stored before the metric callback is registered, so a metric
                // raised as soon as registration completes already finds it.
                SmartCardCore.recordMetric = recordMetric;
                metricCallback = OnMetricCallback;
                NativeMethods.RegisterMetricCallback(metricCallback);
            }
            catch (Exception exception)
            {
                Logging.LogException(exception, "Failed to register log or metric callback", Logging.LogLevel.Error);
            }
        }

        /// <summary>
        /// Invoked from native code; the "[Core]" prefix marks lines that came from the native
        /// library in the shared log.
        /// </summary>
        internal static void OnLogCallback(string message, Logging.LogLevel level)
        {
            Logging.Log($"[Core] {message}", level);
        }

        /// <summary>
        /// Converts the native event type with ConvertToMetricsConfigEventTypes, copies Result and
        /// ResultDetails across, then hands the metric to the stored recorder.
        /// </summary>
        internal static void OnMetricCallback(NativeMetric nativeMetric)
        {
            Logging.Info($"Native metric received: {nativeMetric.EventType}, {nativeMetric.Result}, {nativeMetric.ResultDetails}");

            var metric = new SmartCardNativeMetric(nativeMetric.EventType.ConvertToMetricsConfigEventTypes(), null)
            {
                Result = nativeMetric.Result,
                ResultDetails = nativeMetric.ResultDetails
            };

            recordMetric.Invoke(metric);
        }

        /// <summary>
        /// Cdecl here must match the calling convention the native library uses when it calls back,
        /// or the stack is unbalanced on return.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        delegate void LogCallback([MarshalAs(UnmanagedType.LPWStr)] string message, Logging.LogLevel level);

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        delegate void MetricCallback(NativeMetric metric);

        /// <summary>
        /// Each declaration binds by EntryPoint name in Milaren.SmartCard.Core.dll with Cdecl;
        /// results are marshalled as unsigned 32-bit values into NativeResult.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport(SmartCardCoreDLLPath, EntryPoint = "ListIdentities", CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            internal static extern NativeResult ListIdentities(out int size, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct, SizeParamIndex = 0)] out NativeIdentity[] identities);

            [DllImport(SmartCardCoreDLLPath, EntryPoint = "SupportedAlgorithms", CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            internal static extern NativeResult SupportedAlgorithms(out int size, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct, SizeParamIndex = 0)] out NativeAlgorithm[] algorithms);

            /// <summary>
            /// All strings cross the boundary as UTF-16 pointers; the three inputs are in-only, and
            /// signedHash is filled by the native side.
            /// </summary>
            [DllImport(SmartCardCoreDLLPath, EntryPoint = "SignHash", CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U4)]
            internal static extern NativeResult SignHash(
                [MarshalAs(UnmanagedType.LPWStr), In] string identityID,
                [MarshalAs(UnmanagedType.LPWStr), In] string hash,
                [MarshalAs(UnmanagedType.LPWStr), In] string hashAlgorithm,
                [MarshalAs(UnmanagedType.LPWStr)] out string signedHash
                );

            [DllImport(SmartCardCoreDLLPath, EntryPoint = "RegisterLogCallback", CallingConvention = CallingConvention.Cdecl)]
            internal static extern NativeResult RegisterLogCallback(
                [MarshalAs(UnmanagedType.FunctionPtr), In]
                LogCallback callback
            );

            [DllImport(SmartCardCoreDLLPath, EntryPoint = "RegisterMetricCallback", CallingConvention = CallingConvention.Cdecl)]
            internal static extern NativeResult RegisterMetricCallback(
                [MarshalAs(UnmanagedType.FunctionPtr), In]
                MetricCallback callback
            );
        }
    }
}
