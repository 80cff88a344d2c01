using System;
using Microsoft.Win32;

namespace PeldaDex.Common
{
    public class RegistryAccess
    {
        /// <summary>
        /// Client state key of the update service, keyed by this product's application id.
        /// </summary>
        public static readonly string PELDADEX_OMAHA_ID = "{1AF56862-2FF4-45e9-9736-41960AD23A3C}";
        public static readonly string PELDADEX_OMAHA_CLIENTSTATE_KEY = 
        String.Format("SOFTWARE\\Google\\Update\\ClientState\\{0}\\", PELDADEX_OMAHA_ID);
        public static readonly string PELDADEX_OMAHA_USAGESTATS_VALUE_NAME = "usagestats";
        /// <summary>
        /// Writing "1" under this value name marks the product as used.
        /// </summary>
        public static readonly string PELDADEX_OMAHA_USED_FLAG_VALUE_NAME = "dr";

        /// <summary>A non-specific way to set registry state to indicate that peldadex was in use</summary>
        public static void SetPeldaDexUsageFlag()
        {
            // Failures are only logged, so recording the usage flag can never break the caller.
            try
            {
                SetValue(RegistryHive.CurrentUser, PELDADEX_OMAHA_CLIENTSTATE_KEY,
                         PELDADEX_OMAHA_USED_FLAG_VALUE_NAME, "1");
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        public static void SetValue(RegistryHive hive, string keyName, string valueName, object value)
        {
            // A null value is rejected up front because RegistryKey.SetValue cannot store null.
            Utilities.ThrowIfNull(value, "value");

            // fetch root
            var root = GetHiveRoot(hive);

            // create subkey
            using (var key = root.CreateSubKey(keyName, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                if (key == null)
                    throw new ApplicationException(
                        String.Format("Could not create registry key {0}", keyName));

                // Write it
                key.SetValue(valueName, value);
            }
        }

        public static object GetValue(RegistryHive hive, string keyName, string valueName)
        {
            return GetValue(hive, keyName, valueName, false);
        }

        public static object GetValue(RegistryHive hive, string keyName, string valueName, bool try32BitHive)
        {
            // fetch root
            var root = GetHiveRoot(hive);

            // fetch subkey
            using (var key = root.OpenSubKey(keyName))
            {
                // Only in a 64-bit process does a missing key trigger a retry in the 32-bit
                // registry view.
                if (try32BitHive && key == null && Utilities.ApplicationBitness == 64)
                {
                    // on a 64bit application, try to retrieve from Wow6432Node
                    // this is useful only when the application checking the registry keys
                    // is an add-in running inside a 32bit oofice application
                    // using 32bit application to open the registry key wont return the 64bit keys.
                    // asking for 32 bit keys using the 64 bit application will get the value we need.
                    return Win32Registry.GetValue
                        (hive, keyName, valueName, Win32Registry.RegWow64Options.KEY_WOW64_32KEY);
                }
                else return (key != null) ? key.GetValue(valueName, null) : null;
            }
        }

        private static RegistryKey GetHiveRoot(RegistryHive hive)
        {
            RegistryKey root = null;
            switch (hive)
            {
                case RegistryHive.LocalMachine:
                    root = Registry.LocalMachine;
                    break;
                case RegistryHive.CurrentUser:
                    root = Registry.CurrentUser;
                    break;
                case RegistryHive.ClassesRoot:
                    root = Registry.ClassesRoot;
                    break;
                case RegistryHive.CurrentConfig:
                    root = Registry.CurrentConfig;
                    break;
                case RegistryHive.DynData:
                    root = Registry.DynData;
                    break;
                case RegistryHive.PerformanceData:
                    root = Registry.PerformanceData;
                    break;
                case RegistryHive.Users:
                    root = Registry.Users;
                    break;
                default:
                    // Only the hives listed above are mapped; any other enum value throws.
                    throw new ArgumentException(String.Format("Unsupported registry hive {0}", hive));
            }
            return root;
        }
    }
}
