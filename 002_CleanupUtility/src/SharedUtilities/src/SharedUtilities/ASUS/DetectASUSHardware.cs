/*
 * Reports whether the machine's OEM information names the ASUS constant's text as manufacturer, by
 * reading the Manufacturer value under the OEMInformation key without asking for write access.
 */
using System;
using Microsoft.Win32;

namespace Talvavan.InstallUtilities
{
    public class DetectASUSHardware
    {
        private const RegistryHive hive = RegistryHive.LocalMachine;
        private const string SearchRoot = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\OEMInformation"; // basekey of series of interest
        private const string value = "Manufacturer"; // key to check
        private const string ASUS = "asus";
        /// <summary>
        /// On a 64-bit OS the 64-bit view is used, so a 32-bit process reads the native key rather
        /// than the redirected SOFTWARE branch.
        /// </summary>
        private static RegistryView registryView = (Environment.Is64BitOperatingSystem) ? RegistryView.Registry64 : RegistryView.Registry32;

        public static bool isASUSHardware(ILogger log)
        {
            // http://stackoverflow.com/questions/1302119/detect-32bit-or-64bit-application
            log.WriteLine("Opening Hive \"{0}\" path \"{1}\"", hive.ToString(), SearchRoot);
            // http://stackoverflow.com/questions/3625057/accesing-64-bits-registry-from-within-win32-application
            RegistryKey hklm = RegistryKey.OpenBaseKey(hive, registryView);

            RegistryKey oemInformation = hklm.OpenSubKey(SearchRoot);
            // A missing key means there is no OEM data, which is treated as a false result.
            if (oemInformation == null)
            {
                log.WriteLine("Key not present");
                return false;
            }

            // The "" default makes a missing value read as an empty string, which gives false
            // below.
            string manufacturer = oemInformation.GetValue(value, "").ToString();
            if (manufacturer == null)
            {
                log.WriteLine("\"{0}\" is null", value);
                return false;
            }
            else
            {
                log.WriteLine("Read \"{0}\" \"{1}\"", value, manufacturer);
                // The text is lowercased before the substring test, so the constant's text matches
                // in any casing.
                bool result = manufacturer.ToLower().Contains(ASUS);
                log.WriteLine("Returning {0}", result);
                return result;
            }

        }
    }
}
