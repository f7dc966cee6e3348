using System;
using Microsoft.Win32;

namespace QuaneRo
{
    public class RegEdit
    {
        #region ----- REGISTRY METHODS -----

        /// <summary>
        /// Write a value to the registry
        /// </summary>
        /// <param name="key">full registry key path</param>
        /// <param name="name">name of value in key</param>
        /// <param name="Value">Value to set</param>
        /// <returns></returns>
        public static bool SaveSetting(string key, string name, object Value)
        {
            // Failures are printed to the console and reported as false, never thrown.
            try
            {
                Registry.SetValue(key, name, Value);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("The process failed: {0}", e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Write a integer to the registry
        /// </summary>
        /// <param name="key">full registry key path</param>
        /// <param name="name">name of value in key</param>
        /// <param name="Value">Value to set as string</param>
        /// <returns></returns>
        public static bool SaveSetting(string key, string name, int Value)
        {
            try
            {
                // The integer is stored as a string value, not as a DWORD.
                Registry.SetValue(key, name, Value.ToString());
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("The process failed: {0}", e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Get a String Registry key value
        /// </summary>
        /// <param name="key">Full registry key path</param>
        /// <param name="ValueName">Name of Value</param>
        /// <param name="defaultval">Default to use if no key found.</param>
        /// <returns></returns>
        public static string GetSetting(string key, string ValueName, string defaultval)
        {
            try
            {
                // Registry.GetValue returns null when the key is missing and the default only when
                // the key exists but the value does not, so null is mapped to the default here as
                // well.
                String thisvalue = (String)Registry.GetValue(key, ValueName, defaultval);
                if (thisvalue == null)
                    thisvalue = defaultval;

                return thisvalue;
            }
            catch (Exception e)
            {
                Console.WriteLine("The process failed: {0}", e.ToString());
                return defaultval;
            }
        }

        public static int GetSetting(string key, string ValueName, int ndefaultval)
        {
            string strval=null;
            int nval = 0;
            try
            {
                // The value is read as a string and parsed, which matches the int SaveSetting
                // overload that stores numbers as strings.
                strval = (String)Registry.GetValue(key, ValueName, ndefaultval.ToString());
                if (strval == null)
                    nval = ndefaultval;
                else
                    if (!int.TryParse(strval, out nval))
                        return ndefaultval;

                return nval;
            }
            catch (Exception e)
            {
                Console.WriteLine("The process failed: {0}", e.ToString());
                return ndefaultval;
            }
        }

        /* remove all registry key entries recursively, with given path  */
        public static void DeleteCurrentUserSubKeyTree(string keyName)
        {
            try
            {
                // Errors, including a missing key, are swallowed, so the caller cannot tell
                // whether anything was deleted.
                Registry.CurrentUser.DeleteSubKeyTree(keyName);
            }
            catch {  }
        }

        public static void DeleteCurrentUserKey(string keyName)
        {
            try
            {
                // DeleteSubKey fails on a key that has subkeys; that failure is also swallowed
                // here.
                Registry.CurrentUser.DeleteSubKey(keyName);
            }
            catch { }
        }

        public static void DeleteCurrentUserSetting(string keyName, string value)
        {
            try
            {
                // The key is opened writable because DeleteValue needs write access; a missing key
                // is skipped without error.
                using (var key = Registry.CurrentUser.OpenSubKey(keyName, true))
                {
                    if(key != null)
                    {
                        key.DeleteValue(value);
                    }
                }
            }
            catch { }
        }

        /* delete a single value from registry subkey in HEKY_CURRENT_USER  */
        public static bool DeleteSetting(string key, string name)
        {
            try
            {
                Microsoft.Win32.RegistryKey regkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(key, true);
                // A missing key still returns true, and only a missing value or access failure
                // gives false.
                if (regkey != null) regkey.DeleteValue(name);
                return true;
            }
            catch (Exception e)
            {
                System.Console.WriteLine("The process failed: {0}", e.ToString());
                return false;
            }

        }

        #endregion

    }
}
