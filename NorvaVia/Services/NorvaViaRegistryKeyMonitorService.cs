/*
 * Polls the user's NorvaVia registry key from a thread-pool timer every two seconds and invokes
 * the supplied callback when the key's contents change. Start takes the first snapshot: every
 * value name and value, joined into one string. Each tick rereads that string and compares it with
 * the stored one. A difference replaces the snapshot and fires the callback once. Stop disposes
 * the timer. Exceptions raised on a tick are logged rather than thrown.
 */
using System;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using NorvaVia.Abstractions;
using Milaren.Utilities;

namespace Solnoto.Services
{
    /// <summary>
    /// Watches the NorvaVia registry key of the user and calls back when one of its values changes.
    /// </summary>
    internal class NorvaViaRegistryKeyMonitorService : IService
    {
        private const int CheckIntervalMilliseconds = 2000;
        private readonly Action onChange;
        private Timer timer;
        private string lastValues;

        public NorvaViaRegistryKeyMonitorService(Action onChange)
        {
            this.onChange = onChange;
        }

        public void Start()
        {
            lastValues = ReadValues();
            timer = new Timer(state => Check(), null, CheckIntervalMilliseconds, CheckIntervalMilliseconds);
        }

        public void Stop()
        {
            timer?.Dispose();
        }

        private void Check()
        {
            try
            {
                string values = ReadValues();
                if (values != lastValues)
                {
                    lastValues = values;
                    Logging.Debug("NorvaVia registry key changed");
                    onChange();
                }
            }
            catch (Exception e)
            {
                Logging.LogException(e, Logging.GetModuleAndMethodName());
            }
        }

        private static string ReadValues()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(Constants.NorvaViaRegistryLocation))
            {
                // A missing key reads as an empty string, so removing a key that held values
                // counts as a change and fires the callback.
                return key == null ? string.Empty : string.Join("\n", key.GetValueNames().Select(name => name + "=" + key.GetValue(name)));
            }
        }
    }
}
