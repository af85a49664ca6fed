/*
 * Maintains a per-device identifier in the registry. It fingerprints the machine as DeviceData,
 * using the WMI computer-system UUID or /etc/machine-id off Windows. It compares that fingerprint
 * with the DeviceId and DeviceData stored under HKLM, and also under HKCU when not running as
 * root, then keeps, refreshes or replaces them. CheckDeviceId takes a machine-wide named mutex and
 * calls PerformChecking, which builds the fingerprint and lets RestoreAndValidate turn what it
 * read into an ordered list of Steps. PerformChecking runs those steps, then checks that an id is
 * readable and generates one if not. The run leaves restored and new ids, a newer-version flag and
 * error tags in fields that RecordDelayedMetrics reports, so that method must be called after
 * CheckDeviceId on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Milaren.Utilities.Util;
using Milaren.Utilities.Configuration;
using Newtonsoft.Json;

namespace Milaren.Desktop.DeviceId
{
    public class DeviceIdChecker
    {
        /// <summary>
        /// The same subkey is used in both hives: HKLM holds the machine-wide copy and HKCU the
        /// per-user copy that is used when runAsRoot is false.
        /// </summary>
        private const string DeviceIdRegistryKeyName     = @"SOFTWARE\Milaren\DeviceId";
        private const string DeviceDataValueName         = "DeviceData";
        private const string DeviceIdValueName           = "DeviceId";
        /// <summary>
        /// The Global\ prefix places the mutex in the machine-wide namespace, so runs in different
        /// sessions serialize on one object.
        /// </summary>
        private const string GlobalMutexName             = @"Global\{com.milaren.deviceId}";
        /// <summary>
        /// Short tags of failed stages, appended during a run and replayed by RecordDelayedMetrics;
        /// nothing here clears the list, so running one instance twice accumulates the tags of both
        /// runs.
        /// </summary>
        private List<string> errors                      = new List<string>();
        private DeviceIdCheckerLogger logger;
        private DeviceIdCheckerRegistryHandler registryHandler;
        /// <summary>
        /// Chooses the hive for every write (true: HKLM, false: HKCU) and decides whether HKCU is
        /// consulted or cleared at all.
        /// </summary>
        private bool runAsRoot;
        /// <summary>
        /// Id found in the registry before any regeneration; RecordDelayedMetrics compares it with
        /// newDeviceId.
        /// </summary>
        private string restoredDeviceId;
        /// <summary>
        /// Set only when a stored DeviceData matched the fresh one at the same Version; read only
        /// for logging.
        /// </summary>
        private DeviceData restoredDeviceData;
        /// <summary>
        /// Set after an id is generated, and reset to null if writing it fails, so it names only an
        /// id that reached the registry.
        /// </summary>
        private string newDeviceId;
        /// <summary>
        /// True when the stored global DeviceData carries a higher Version than the freshly built
        /// one; the run then leaves the stored data untouched.
        /// </summary>
        private bool newerVersionFound;

        /// <summary>
        /// The handler can be supplied so registry access can be replaced; runAsRoot defaults to
        /// machine-wide storage.
        /// </summary>
        public DeviceIdChecker(DeviceIdCheckerLogger loggerImpl,
                               DeviceIdCheckerRegistryHandler handler,
                               bool runAsRoot = true)
        {
            this.logger = loggerImpl;
            this.registryHandler = handler;
            this.runAsRoot = runAsRoot;
        }

        public DeviceIdChecker(DeviceIdCheckerLogger loggerImpl, bool runAsRoot = true) :
            this(loggerImpl, new DeviceIdCheckerRegistryHandler(), runAsRoot)
        {
        }

        /// <summary>
        /// Any failure, including a missing key or value, yields null, but an empty or whitespace
        /// value is returned as it is.
        /// </summary>
        public static string GetGlobalDeviceId() {
            try
            {
                var registryHandler = new DeviceIdCheckerRegistryHandler();
                return registryHandler.ReadHKLMRegistryString(DeviceIdRegistryKeyName,
                                                              DeviceIdValueName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A throwing or blank HKCU read falls through to the HKLM id; like GetGlobalDeviceId it
        /// uses a fresh handler, not an injected one.
        /// </summary>
        public static string GetLocalThenGlobalDeviceId()
        {
            try
            {
                var registryHandler = new DeviceIdCheckerRegistryHandler();
                var local = registryHandler.ReadHKCURegistryString(DeviceIdRegistryKeyName,
                                                                       DeviceIdValueName);
                if (!String.IsNullOrWhiteSpace(local))
                {
                    return local;
                }
            }
            catch (Exception)
            {
                //no local DeviceId in registry
            }

            return DeviceIdChecker.GetGlobalDeviceId();
        }

        /// <summary>
        /// On any failure it logs, adds the BuildDeviceData tag and returns null, which makes
        /// PerformChecking stop before touching the registry.
        /// </summary>
        public virtual DeviceData BuildDeviceData()
        {
            try
            {
                var deviceData                  = new DeviceData();
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                {
                    // Mono has no WMI: off Windows the machine's id is the one Linux keeps.
                    deviceData.ComputerSystemProductUUID = new Guid(System.IO.File.ReadAllText("/etc/machine-id").Trim()).ToString().ToUpperInvariant();
                    return deviceData;
                }
                // Connects to the local root\CIMV2 namespace explicitly before the query runs.
                var scope                       = new ManagementScope(String.Format(CultureInfo.InvariantCulture, @"\\{0}\root\CIMV2", "localhost"), null);
                scope.Connect();
                var query                       = new ObjectQuery("SELECT UUID FROM Win32_ComputerSystemProduct");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                {
                    foreach (var item in searcher.Get())
                    {
                        // Each returned row appends its UUID, so with a single row the property is
                        // exactly that UUID, and several rows would be concatenated.
                        deviceData.ComputerSystemProductUUID += item["UUID"].ToString();
                    }
                }
                return deviceData;
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "Failed to build DeviceData object");
                errors.Add("BuildDeviceData");
                return null;
            }
        }

        /// <summary>
        /// Without a fingerprint nothing is read or written; otherwise the steps run in list order
        /// and VerifyDeviceId is checked last whatever the steps did.
        /// </summary>
        public void PerformChecking()
        {
            DeviceData deviceData = BuildDeviceData();
            if (deviceData == null)
            {
                logger.Error("DeviceData not generated. Aborting DeviceId checking.");
                return;
            }
            List<Steps> steps = RestoreAndValidate(deviceData);
            logger.Info("Checking DeviceData.");
            logger.Info($"DeviceData read from registry: {(restoredDeviceData != null?restoredDeviceData.SerializeToJson():"empty")}");
            logger.Info($"Generated DeviceData: {(deviceData != null?deviceData.SerializeToJson():"empty")}");

            // CLEAR_LOCAL_DATA is always placed before REGENERATE_DEVICEDATA in the lists built
            // below, so in HKCU mode the subkey is deleted before the fresh DeviceData is written
            // into it; the reverse order would delete the new data.
            foreach (var step in steps)
            {
                switch(step)
                {
                    case Steps.CLEAR_LOCAL_DATA:
                        ClearLocalProperties();
                        break;
                    case Steps.GENERATE_DEVICEID_AND_DEVICEDATA:
                        // The data is stored first and then a new random id; both go to the hive
                        // chosen by runAsRoot.
                        SaveDeviceDataInRegistry(deviceData);
                        GenerateAndStoreNewDeviceId();
                        break;
                    case Steps.REGENERATE_DEVICEDATA:
                        SaveDeviceDataInRegistry(deviceData);
                        break;
                    default:
                        break;
                }
            }

            // Passes when a non-blank HKLM id exists or, in HKCU mode, a non-blank HKCU id;
            // otherwise another id is generated, even if one was written above but cannot be read
            // back.
            if (!VerifyDeviceId())
            {
                logger.Error("DeviceId verification failed. Generating new one.");
                GenerateAndStoreNewDeviceId();
            }
        }

        /// <summary>
        /// Serializes checks across all processes on the machine through the named mutex, and turns
        /// any exception from PerformChecking into a logged UnknownError tag.
        /// </summary>
        public void CheckDeviceId()
        {
            logger.Info("Starting DeviceId generator.");
            bool createdNew;
            // The rule grants Everyone full control, so processes running under other accounts can
            // open and wait on the same mutex.
            var sid                         = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            var rule                        = new MutexAccessRule(sid, MutexRights.FullControl, AccessControlType.Allow);
            var mutexSec                    = new MutexSecurity();
            mutexSec.AddAccessRule(rule);
            using (Mutex globalMutex        = new Mutex(false, GlobalMutexName, out createdNew, mutexSec))
            {
                bool gotHandle = false;
                try
                {
                    try
                    {
                        // Blocks until no other process holds the mutex.
                        gotHandle = globalMutex.WaitOne(Timeout.Infinite, false);
                        if (!gotHandle)
                        {
                            logger.Error("Failed to get global mutex handle.");
                            errors.Add("GlobalMutexError");
                            return;
                        }
                    }
                    catch (AbandonedMutexException)
                    {
                        // An abandoned mutex means the previous owner exited without releasing it;
                        // this thread still receives ownership, so checking goes on and the mutex
                        // must be released.
                        gotHandle = true;
                    }

                    logger.Info("Global mutex obtained. Start checking.");
                    PerformChecking();
                }
                catch (Exception ex)
                {
                    logger.Error("Exception during DeviceId checking.");
                    logger.LogException(ex);
                    errors.Add("UnknownError");
                }
                finally
                {
                    // ReleaseMutex throws when the calling thread does not own the mutex, so
                    // release happens only after a successful wait.
                    if (gotHandle)
                    {
                        globalMutex.ReleaseMutex();
                    }
                }
            }
            
        }

        /// <summary>
        /// Sends every error tag first, then at most one of: newer-version skip, new id or id
        /// change. Example: global id a was restored but the data did not match, so id b was
        /// generated; a differs from b and DeviceIdChanged(a) is recorded. When no id was generated
        /// or its write failed, nothing follows the tags.
        /// </summary>
        public void RecordDelayedMetrics(DeviceIdCheckerMetrics metricsCollector)
        {
            foreach (var error in errors)
            {
                metricsCollector.RecordDeviceIdGeneratorError(error);
            }

            // A newer stored version suppresses the id events, though the error tags have already
            // been sent.
            if (newerVersionFound)
            {
                metricsCollector.RecordCheckSkippedNewerVersionFound();
                return;
            }

            if (newDeviceId is null)
            {
                return;
            }

            if (restoredDeviceId is null)
            {
                metricsCollector.RecordNewDeviceIdCreated();
            }
            else if (restoredDeviceId != newDeviceId)
            {
                metricsCollector.RecordDeviceIdChanged(restoredDeviceId);
            }
        }

        /// <summary>
        /// A missing value, a parse error or any other exception is logged at a level suited to its
        /// kind and yields null.
        /// </summary>
        private DeviceData RestoreGlobalDeviceData()
        {
            try
            {
                return DeviceData.FromJsonString(registryHandler.ReadHKLMRegistryString(DeviceIdRegistryKeyName,
                                                                       DeviceDataValueName));
            }
            catch (DeviceIdCheckerRegistryHandler.RegistryFailure ex)
            {
                logger.Info($"Failed reading global DeviceData from registry: {ex.Reason}");
            }
            catch (DeviceDataParsingException ex)
            {
                logger.LogException(ex, $"Failed parsing global DeviceData from registry: {ex.Reason}");
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "Exception while reading global DeviceData from registry.");
            }
            return null;
        }

        /// <summary>
        /// Same as the global reader, but for the HKCU copy.
        /// </summary>
        private DeviceData RestoreLocalDeviceData()
        {
            try
            {
                return DeviceData.FromJsonString(registryHandler.ReadHKCURegistryString(DeviceIdRegistryKeyName,
                                                                       DeviceDataValueName));
            }
            catch (DeviceIdCheckerRegistryHandler.RegistryFailure ex)
            {
                logger.Info($"Failed reading local DeviceData from registry: {ex.Reason}");
            }
            catch (DeviceDataParsingException ex)
            {
                logger.LogException(ex, $"Failed parsing local DeviceData from registry: {ex.Reason}");
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "Exception while reading local DeviceData from registry.");
            }
            return null;
        }

        /// <summary>
        /// A failed write is logged and tagged SaveDeviceData instead of thrown, so later steps
        /// still run.
        /// </summary>
        private void SaveDeviceDataInRegistry(DeviceData deviceData)
        {
            if (deviceData == null)
            {
                logger.Warning("DeviceData not provided. Will not be stored in registry.");
                return;
            }
            try
            {
                var serializedData = deviceData.SerializeToJson();
                if (runAsRoot)
                {
                    registryHandler.SetHKLMRegistryString(serializedData, DeviceIdRegistryKeyName, DeviceDataValueName);
                }
                else
                {
                    registryHandler.SetHKCURegistryString(serializedData, DeviceIdRegistryKeyName, DeviceDataValueName);
                }
                logger.Info($"DeviceData successfully stored in registry: {serializedData}");
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "Saving DeviceData in registry failed.");
                errors.Add("SaveDeviceData");
            }
        }

        private void GenerateAndStoreNewDeviceId()
        {
            logger.Info("Generating new DeviceId.");
            try
            {                
                // A random lower-case GUID that is not derived from the fingerprint.
                newDeviceId = Guid.NewGuid().ToString().ToLower();
                if (runAsRoot)
                {
                    registryHandler.SetHKLMRegistryString(newDeviceId, DeviceIdRegistryKeyName, DeviceIdValueName);
                }
                else
                {
                    registryHandler.SetHKCURegistryString(newDeviceId, DeviceIdRegistryKeyName, DeviceIdValueName);
                }
                logger.Info($"New DeviceId generated: \"{newDeviceId}\"");
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "Failed to generate new DeviceId.");
                errors.Add("SaveDeviceId");
                // Cleared so RecordDelayedMetrics does not report an id that never reached the
                // registry.
                newDeviceId = null;
            }
        }

        /// <summary>
        /// A missing key or value, a non-string value and blank text all count as no id and give
        /// null.
        /// </summary>
        private string RestoreGlobalDeviceId()
        {
            try
            {
                var readId = registryHandler.ReadHKLMRegistryString(DeviceIdRegistryKeyName,
                                                                    DeviceIdValueName);
                if (String.IsNullOrWhiteSpace(readId))
                {
                    return null;
                }
                return readId;
            }
            catch (Exception) //No stored DeviceId
            {
                return null;
            }
        }

        /// <summary>
        /// HKCU counterpart of RestoreGlobalDeviceId with the same null rules.
        /// </summary>
        private string RestoreLocalDeviceId()
        {
            try
            {
                var readId = registryHandler.ReadHKCURegistryString(DeviceIdRegistryKeyName,
                                                                    DeviceIdValueName);
                if (String.IsNullOrWhiteSpace(readId))
                {
                    return null;
                }
                return readId;
            }
            catch (Exception) //No stored DeviceId
            {
                return null;
            }
        }

        /// <summary>
        /// A machine-wide id counts in both modes; the HKCU id is consulted only when not running
        /// as root and no HKLM id exists.
        /// </summary>
        private bool VerifyDeviceId()
        {
            try
            {
                bool globalPresent = !String.IsNullOrWhiteSpace(RestoreGlobalDeviceId());
                if (!globalPresent && !runAsRoot)
                {
                    return !String.IsNullOrWhiteSpace(RestoreLocalDeviceId());
                }
                return globalPresent;
            }
            catch (DeviceIdCheckerRegistryHandler.RegistryFailure ex)
            {
                logger.Error($"DeviceId verification failed: {ex.Reason}");
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "Exception while verifing DeviceId");
                return false;
            }
            return false;
        }

        /// <summary>
        /// Actions PerformChecking runs in list order: rewrite only the DeviceData, write both a
        /// new DeviceData and a new id, or delete the whole HKCU subkey.
        /// </summary>
        private enum Steps
        {
            REGENERATE_DEVICEDATA,
            GENERATE_DEVICEID_AND_DEVICEDATA,
            CLEAR_LOCAL_DATA
        }
        /// <summary>
        /// A non-null list means the HKLM state is accepted; null tells the caller to look further
        /// or regenerate. No id or no data gives null. Equal Version with equal data keeps
        /// everything. A higher stored Version (e.g. stored 3, current 2) keeps it and sets
        /// newerVersionFound. A lower stored Version with equal data (stored 1, current 2) keeps
        /// the id and rewrites the data. Any other mismatch gives null. In HKCU mode every accepted
        /// case also clears the local copy.
        /// </summary>
        private List<Steps> RestoreAndValidateGlobalProperties(DeviceData currentDeviceData)
        {
            var restoredGlobalDeviceId                  = RestoreGlobalDeviceId();
            var maybeRestoredGlobalDeviceData           = RestoreGlobalDeviceData();
            var steps                                   = new List<Steps>();
            if (restoredGlobalDeviceId is null)
            {
                return null;
            }
            // Recorded before the data checks, so a later regeneration is reported as a change of
            // this id.
            restoredDeviceId = restoredGlobalDeviceId;
            logger.Info("Restored global DeviceId");
            if (maybeRestoredGlobalDeviceData is null)
            {
                return null;
            }
            if (currentDeviceData.Version             == maybeRestoredGlobalDeviceData.Version)
            {
                if (maybeRestoredGlobalDeviceData    == currentDeviceData)
                {
                    restoredDeviceData                     = maybeRestoredGlobalDeviceData;
                    logger.Info("Restored global DeviceData");
                    if (!runAsRoot)
                    {
                        steps.Add(Steps.CLEAR_LOCAL_DATA);
                    }
                    return steps;
                }
            }
            else if (currentDeviceData.Version        <  maybeRestoredGlobalDeviceData.Version)
            {
                logger.Info("Restored data is in newer version");
                newerVersionFound = true;
                if (!runAsRoot)
                {
                    steps.Add(Steps.CLEAR_LOCAL_DATA);
                }
                return steps;
            }
            else if (maybeRestoredGlobalDeviceData    == currentDeviceData)
            {
                logger.Info("Restored data match but is in older version");
                if (!runAsRoot)
                {
                    steps.Add(Steps.CLEAR_LOCAL_DATA);
                }
                steps.Add(Steps.REGENERATE_DEVICEDATA);
                return steps;
            }
            return null;
        }

        /// <summary>
        /// Accepts HKCU only when an id exists and the stored data equals the current data at the
        /// same Version, returning an empty list (nothing to do); otherwise null. The local id
        /// replaces restoredDeviceId even if the data then fails to match.
        /// </summary>
        private List<Steps> RestoreAndValidateLocalProperties(DeviceData currentDeviceData)
        {
            var restoredLocalDeviceId                   = RestoreLocalDeviceId();
            var maybeRestoredLocalDeviceData            = RestoreLocalDeviceData();
            if (restoredLocalDeviceId != null)
            {
                restoredDeviceId = restoredLocalDeviceId;
                logger.Info("Restored local DeviceId");
                if (maybeRestoredLocalDeviceData == currentDeviceData &&
                    maybeRestoredLocalDeviceData.Version == currentDeviceData.Version)
                {
                    restoredDeviceData                  = maybeRestoredLocalDeviceData;
                    logger.Info("Restored local DeviceData");
                    return new List<Steps>();
                }
            }
            return null;
        }

        /// <summary>
        /// HKLM is tried first. In root mode HKCU is never read, and a rejected global state means
        /// generating both values; otherwise HKCU gets a chance before the same fallback.
        /// </summary>
        private List<Steps> RestoreAndValidate(DeviceData currentDeviceData)
        {
            var maybeResult                             = RestoreAndValidateGlobalProperties(currentDeviceData);
            if (maybeResult is not null)
            {
                return maybeResult;
            }
            if (runAsRoot)
            {
                logger.Info("Restored global data do not match");
                return new List<Steps>
                {
                    Steps.GENERATE_DEVICEID_AND_DEVICEDATA
                };
            }
            var maybeLocalResult                        = RestoreAndValidateLocalProperties(currentDeviceData);
            if (maybeLocalResult is not null)
            {
                return maybeLocalResult;
            }
            logger.Info("Restored data do not match");
            return new List<Steps>
            {
                Steps.GENERATE_DEVICEID_AND_DEVICEDATA
            };
        }
       
        /// <summary>
        /// Removes the whole HKCU subkey, DeviceId and DeviceData together; the handler deletes
        /// with throwOnMissingSubKey false, so an absent key is not an error.
        /// </summary>
        private void ClearLocalProperties()
        {
            logger.Info("Clearing local properties");
            registryHandler.DeleteHKCURegistry(DeviceIdRegistryKeyName);
        }
    }
}
