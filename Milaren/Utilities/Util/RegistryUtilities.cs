using Solnoto;
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace Milaren.Utilities.Util
{
    public class RegistryUtilities
    {
        private readonly RegistryHive defaultHive;
        private readonly RegistryView? defaultView;
        private readonly RegistryExceptionHandler registryExceptionHandler;

        public RegistryUtilities() : this(RegistryHive.CurrentUser)
        {
        }

        public RegistryUtilities(RegistryHive defaultHive, RegistryView? defaultView = null, RegistryExceptionHandler registryExceptionHandler = null)
        {
            this.defaultHive = defaultHive;
            this.defaultView = defaultView;
            this.registryExceptionHandler = registryExceptionHandler ?? new RegistryExceptionHandler((Exception ex, string message) =>
                  {
                      Logging.LogException(ex, message, Logging.LogLevel.Err, false);
                  });
        }

        #region -- PUBLIC --

        /// <summary>
        /// Gets the value of the given registry value. Registry64 will be tried first before Registry32.
        /// </summary>
        /// <param name="registryLocation">Location of the registry key tha contains the value.</param>
        /// <param name="valueName">Name of the registry value.</param>
        /// <param name="result">The value that was returned. Will be set to new Int32() if no value is found.</param>
        /// <param name="hiveOverride">If set, this hive will be used instead of the default one.</param>
        /// <param name="viewOverride">If set, this view will be used instead of the default one.</param>
        /// <returns>True if value was found and returned.</returns>
        public bool GetValue(string registryLocation, string valueName, out int result, RegistryHive? hiveOverride = null, RegistryView? viewOverride = null)
        {
            bool found = false;
            result = new int();

            // Get value. This will return object.
            object resultObject;
            found = this.GetValue(registryLocation, valueName, out resultObject, hiveOverride, viewOverride);

            // If value found, convert it (should be int) to Int32.
            if (found)
            {
                try
                {
                    result = Convert.ToInt32(resultObject);
                }
                catch (Exception ex)
                {
                    this.registryExceptionHandler?.Invoke(ex, String.Format("[GetValue] Value '{0}' could not be converted to an Int32. {1}", String.Format("{0}", resultObject), Logging.GetModuleAndMethodName()));
                    found = false;
                }
            }            

            return found;
        }

        /// <summary>
        /// Gets the value of the given registry value. Registry64 will be tried first before Registry32.
        /// </summary>
        /// <param name="registryLocation">Location of the registry key tha contains the value.</param>
        /// <param name="valueName">Name of the registry value.</param>
        /// <param name="result">The value that was returned. Will be set to null if no value is found.</param>
        /// <param name="hiveOverride">If set, this hive will be used instead of the default one.</param>
        /// <param name="viewOverride">If set, this view will be used instead of the default one.</param>
        /// <returns>True if value was found and returned.</returns>
        public bool GetValue(string registryLocation, string valueName, out string result, RegistryHive? hiveOverride = null, RegistryView? viewOverride = null)
        {
            bool found = false;
            result = null;

            // Get value. This will return object.
            object resultObject;
            found = this.GetValue(registryLocation, valueName, out resultObject, hiveOverride, viewOverride);

            // If value found, convert it to String.
            if (found)
            {
                result = System.Convert.ToString(resultObject);
            }

            return found;
        }

        /// <summary>
        /// Gets the value named by (hive, view, key path, value name).
        /// </summary>
        public bool GetValue(Tuple<RegistryHive, RegistryView, string, string> key, out int result)
        {
            return this.GetValue(key.Item3, key.Item4, out result, key.Item1, key.Item2);
        }

        public bool GetValue(Tuple<RegistryHive, RegistryView, string, string> key, out string result)
        {
            return this.GetValue(key.Item3, key.Item4, out result, key.Item1, key.Item2);
        }

        /// <summary>
        /// Sets the value of a Registry entry. Registry64 will be tried first before Registry32. If value does not exist it will be created.
        /// </summary>
        /// <param name="registryLocation">The registry location.</param>
        /// <param name="registryValueName">Name of the registry value.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public bool SetValue(string registryLocation, string registryValueName, int value, RegistryHive? hiveOverride = null, RegistryView? viewOverride = null)
        {
            return SetValue(registryLocation, registryValueName, value, RegistryValueKind.DWord, hiveOverride, viewOverride);
        }

        /// <summary>
        /// Sets the value of a Registry entry. Registry64 will be tried first before Registry32. If value does not exist it will be created.
        /// </summary>
        /// <param name="registryLocation">The registry location.</param>
        /// <param name="registryValueName">Name of the registry value.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public bool SetValue(string registryLocation, string registryValueName, string value, RegistryHive? hiveOverride = null, RegistryView? viewOverride = null)
        {
            return SetValue(registryLocation, registryValueName, value, RegistryValueKind.String, hiveOverride, viewOverride);
        }

        /// <summary>
        /// Gets the subkeys of a Registry key in a specific view (32 or 64 bit).
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="registryLocation">The full registry key path.</param>
        /// <param name="result">The result.</param>
        /// <param name="hiveOverride">If set, this hive will be used instead of the default one.</param>
        /// <returns></returns>
        public bool GetSubKeysInView(RegistryView view, string registryLocation, out IEnumerable<string> result, RegistryHive? hiveOverride = null)
        {
            RegistryHive hive = hiveOverride ?? this.defaultHive;
            result = null;

            try
            {
                RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view);
                using (baseKey = baseKey.OpenSubKey(registryLocation))
                {
                    if (baseKey == null)
                    {
                        return false;
                    }
                    result = baseKey.GetSubKeyNames();
                }
                return true;
            }
            catch (Exception ex)
            {
                this.registryExceptionHandler?.Invoke(ex, "[GetSubKeysInView] Registry Exception found. " + Logging.GetModuleAndMethodName());
                return false;
            }
        }

        /// <summary>
        /// Gets value names in a specific view (32 or 64 bit).
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="registryLocation">The full registry key path.</param>
        /// <param name="result">The result.</param>
        /// <param name="hiveOverride">If set, this hive will be used instead of the default one.</param>
        /// <returns></returns>
        public virtual bool GetValueNamesInView(RegistryView view, string registryLocation, out IEnumerable<string> result, RegistryHive? hiveOverride = null)
        {
            RegistryHive hive = hiveOverride ?? this.defaultHive;
            result = null;

            try
            {
                RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view);
                using (baseKey = baseKey.OpenSubKey(registryLocation))
                {
                    if (baseKey == null)
                    {
                        return false;
                    }
                    result = baseKey.GetValueNames();
                }

                return true;
            }
            catch (Exception ex)
            {
                this.registryExceptionHandler?.Invoke(ex, "[GetValueNamesInView] Registry Exception found. " + Logging.GetModuleAndMethodName());
                return false;
            }
        }

        /// <summary>
        /// Deletes the value in a specific view (32 or 64 bit).
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="registryLocation">The full registry key path.</param>
        /// <param name="registryValueName">Name of the registry value.</param>
        /// <param name="hiveOverride">If set, this hive will be used instead of the default one.</param>
        /// <returns></returns>
        public bool DeleteValueInView(RegistryView view, string registryLocation, string valueName, RegistryHive? hiveOverride = null)
        {
            RegistryHive hive = hiveOverride ?? this.defaultHive;

            try
            {
                RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view);
                using (baseKey = baseKey.OpenSubKey(registryLocation, true))
                {
                    if (baseKey == null)
                    {
                        return false;
                    }
                    baseKey.DeleteValue(valueName);
                }
                return true;
            }
            catch (Exception ex)
            {
                this.registryExceptionHandler?.Invoke(ex, "[DeleteValueInView] Registry Exception found. " + Logging.GetModuleAndMethodName());
                return false;
            }
        }

        /// <summary>
        /// Deletes the value in all views (32 and 64 bit)
        /// </summary>
        /// <param name="registryLocation">The full registry key path.</param>
        /// <param name="valueName">Name of the registry value.</param>
        /// <param name="hiveOverride">If set, this hive will be used instead of the default one.</param>
        /// <returns></returns>
        public bool DeleteValueInAllViews(string registryLocation, string valueName, RegistryHive? hiveOverride = null)
        {
            bool deleted32 = this.DeleteValueInView(RegistryView.Registry32, registryLocation, valueName, hiveOverride);
            bool deleted64 = this.DeleteValueInView(RegistryView.Registry64, registryLocation, valueName, hiveOverride);

            return deleted32 || deleted64;
        }

        /// <summary>
        /// Checks if a key exists in a specific view (32 or 64 bit).
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="registryLocation">The full registry key path.</param>
        /// <param name="hiveOverride">If set, this hive will be used instead of the default one.</param>
        /// <returns></returns>
        public bool CheckIfKeyExistsInView(RegistryView view, string registryLocation, RegistryHive? hiveOverride = null)
        {
            RegistryHive hive = hiveOverride ?? this.defaultHive;

            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view).OpenSubKey(registryLocation))
                {
                    return baseKey != null;
                }
            }
            catch (Exception ex)
            {
                this.registryExceptionHandler?.Invoke(ex, "[CheckIfKeyExistsInView] Registry Exception found. " + Logging.GetModuleAndMethodName());
                return false;
            }
        }

        /// <summary>
        /// Gets the views for which the key exists.
        /// </summary>
        /// <param name="registryLocation">The registry location.</param>
        /// <param name="hiveOverride">If set, this hive will be used instead of the default one.</param>
        /// <returns></returns>
        public List<RegistryView> GetViewsForKey(string registryLocation, RegistryHive? hiveOverride = null)
        {
            RegistryHive hive = hiveOverride ?? this.defaultHive;
            List<RegistryView> views = new List<RegistryView>();
            if (this.CheckIfKeyExistsInView(RegistryView.Registry32, registryLocation, hive))
            {
                views.Add(RegistryView.Registry32);
            }
            if (this.CheckIfKeyExistsInView(RegistryView.Registry64, registryLocation, hive))
            {
                views.Add(RegistryView.Registry64);
            }
            return views;
        }

        /// <summary>
        /// Checks if a key exists in any view (32 or 64 bit).
        /// </summary>
        /// <param name="registryLocation">The full registry key path.</param>
        /// <param name="hiveOverride">If set, this hive will be used instead of the default one.</param>
        /// <returns></returns>
        public bool CheckIfKeyExistsInAnyView(string registryLocation, RegistryHive? hiveOverride = null)
        {
            RegistryHive hive = hiveOverride ?? this.defaultHive;
            return this.CheckIfKeyExistsInView(RegistryView.Registry32, registryLocation, hive) || this.CheckIfKeyExistsInView(RegistryView.Registry64, registryLocation, hive);
        }

        /// <summary>
        /// Deletes the key in the specific view (32 or 64 bit).
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="registryLocation">The full registry key path.</param>
        /// <param name="hiveOverride">If set, this hive will be used instead of the default one.</param>
        /// <returns></returns>
        public bool DeleteKeyInView(RegistryView view, string registryLocation, RegistryHive? hiveOverride = null)
        {
            RegistryHive hive = hiveOverride ?? this.defaultHive;

            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
                {
                    baseKey.DeleteSubKey(registryLocation);
                }
            }
            catch (Exception ex)
            {
                this.registryExceptionHandler?.Invoke(ex, "[DeleteKeyInView] Registry Exception found. " + Logging.GetModuleAndMethodName());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes the key in all views (32 and 64 bit)
        /// </summary>
        /// <param name="registryLocation">The full registry key path.</param>
        /// <param name="hiveOverride">If set, this hive will be used instead of the default one.</param>
        /// <returns></returns>
        public bool DeleteKeyInAllViews(string registryLocation, RegistryHive? hiveOverride = null)
        {
            bool deleted32 = this.DeleteKeyInView(RegistryView.Registry32, registryLocation, hiveOverride);
            bool deleted64 = this.DeleteKeyInView(RegistryView.Registry64, registryLocation, hiveOverride);

            return deleted32 || deleted64;
        }

        #endregion

        #region -- PRIVATE --

        /// <summary>
        /// Gets the value of the given registry value. Registry64 will be tried first before Registry32.
        /// </summary>
        /// <param name="registryLocation">Location of the registry key tha contains the value.</param>
        /// <param name="valueName">Name of the registry value.</param>
        /// <param name="result">The value that was returned.</param>
        /// <param name="hiveOverride">If set, this hive will be used instead of the default one.</param>
        /// <param name="viewOverride">If set, this view will be used instead of the default one.</param>
        /// <returns>True if value was found and returned.</returns>
        bool GetValue(string registryLocation, string valueName, out object result, RegistryHive? hiveOverride = null, RegistryView? viewOverride = null)
        {
            // Use override values if given.
            RegistryHive hive = hiveOverride ?? this.defaultHive;
            RegistryView? viewChoice = viewOverride ?? this.defaultView;

            // Try the given view first, if given.
            if (viewChoice.HasValue)
            {
                return this.GetValueFromView(hive, viewChoice.Value, registryLocation, valueName, out result);
            }

            // If a view was not given, try 64 bit first.
            return this.GetValueFromView(hive, RegistryView.Registry64, registryLocation, valueName, out result) || this.GetValueFromView(hive, RegistryView.Registry32, registryLocation, valueName, out result);
        }

        /// <summary>
        /// Gets a RegistryValue from the specifi view.
        /// </summary>
        /// <param name="hive">The hive.</param>
        /// <param name="view">The view.</param>
        /// <param name="registryLocation">The full registry key path.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="result">The result.</param>
        /// <returns></returns>
        bool GetValueFromView(RegistryHive hive, RegistryView view, string registryLocation, string valueName, out object result)
        {
            result = null;

            try
            {
                RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view);
                using (baseKey = baseKey.OpenSubKey(registryLocation))
                {
                    if (baseKey == null)
                    {
                        return false;
                    }

                    object val = baseKey.GetValue(valueName);
                    if (val == null)
                    {
                        return false;
                    }

                    result = val;
                    return true;
                }
            }
            catch (Exception ex)
            {
                this.registryExceptionHandler?.Invoke(ex, "[GetValue] Registry Exception found. " + Logging.GetModuleAndMethodName());
                return false;
            }
        }


        /// <summary>
        /// Sets the value of a Registry entry. Registry64 will be tried first before Registry32. If value does not exist it will be created.
        /// </summary>
        /// <param name="registryLocation">The registry location.</param>
        /// <param name="registryValueName">Name of the registry value.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        bool SetValue(string registryLocation, string registryValueName, object value, RegistryValueKind registryValueKind = RegistryValueKind.Unknown, RegistryHive? hiveOverride = null, RegistryView? viewOverride = null)
        {
            // Use override values if given.
            RegistryHive hive = hiveOverride ?? this.defaultHive;
            RegistryView? viewChoice = viewOverride ?? this.defaultView;

            // Try the given view first, if given.
            if (viewChoice.HasValue)
            {
                return this.SetValueForView(hive, viewChoice.Value, registryLocation, registryValueName, value, registryValueKind);
            }

            bool isSetIn64BitView = false;
            // Try 64 bit if no view was given.
            try
            {
                RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
                using (baseKey = baseKey.OpenSubKey(registryLocation, true))
                {
                    if (baseKey?.GetValue(registryValueName) != null)
                    {
                        baseKey.SetValue(registryValueName, value, registryValueKind);
                        isSetIn64BitView = true;
                    }
                }
            }
            catch (Exception ex)
            {
                this.registryExceptionHandler?.Invoke(ex, "[SetValue] Registry Exception found for . Still trying to set value. " + Logging.GetModuleAndMethodName());
            }

            // Also set it in 32bit view if it exists there
            try
            {
                RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32);
                using (baseKey = baseKey.OpenSubKey(registryLocation, true))
                {
                    if (baseKey?.GetValue(registryValueName) != null)
                    {
                        baseKey.SetValue(registryValueName, value, registryValueKind);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                this.registryExceptionHandler?.Invoke(ex, "[SetValue] Registry Exception found. Still trying to set value in 64-bit view. " + Logging.GetModuleAndMethodName());
            }

            // It wasn't already set, set it in 64bit view
            if (!isSetIn64BitView)
            {
                return this.SetValueForView(hive, RegistryView.Registry64, registryLocation, registryValueName, value, registryValueKind);
            }

            return true;
        }

        /// <summary>
        /// Sets the value in one specific view.
        /// </summary>
        /// <param name="hive">The hive.</param>
        /// <param name="view">The view.</param>
        /// <param name="registryLocation">The full registry key path.</param>
        /// <param name="registryValueName">Name of the registry value.</param>
        /// <param name="value">The value.</param>
        /// <param name="registryValueKind">Kind of the registry value.</param>
        /// <returns></returns>
        bool SetValueForView(RegistryHive hive, RegistryView view, string registryLocation, string registryValueName, object value, RegistryValueKind registryValueKind = RegistryValueKind.Unknown)
        {
            try
            {
                RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view);
                using (baseKey = baseKey.CreateSubKey(registryLocation))
                {
                    baseKey.SetValue(registryValueName, value, registryValueKind);
                }
            }
            catch (Exception ex)
            {
                this.registryExceptionHandler?.Invoke(ex, "[SetValue] Registry Exception found. " + Logging.GetModuleAndMethodName());
                return false;
            }
            return true;
        }
        #endregion
    }
}
