/*
 * Applies one fixed tweak to network adapter settings. In each instance subkey of the network
 * adapter class key whose MatchingDeviceId equals the given hardware ID exactly, gpioFunc0ActHi is
 * deleted whatever its data, and gpioLedCustom is set to the string "3".
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace Talvavan.InstallUtilities
{
    public class JupiterHardwareSettingsTweaker
    {
        public static void ExecuteTweak(ILogger log)
        {
            // Generic settings for all tweaks
            RegistryHive hive = RegistryHive.LocalMachine;
            string searchRoot = "SYSTEM\\CurrentControlSet\\Control\\Class\\{4d36e972-e325-11ce-bfc1-08002be10318}";

            List<KeyValuePair<string, string>> KeysToCheck = new List<KeyValuePair<string, string>>();
            KeysToCheck.Add(new KeyValuePair<string, string>("MatchingDeviceId", "pci\\ven_168c&dev_0034&subsys_20031a56"));

            List<KeyValuePair<string, string>> KeysToRemove = new List<KeyValuePair<string, string>>();
            // The null value means the delete happens whatever the current data is.
            KeysToRemove.Add (new KeyValuePair<string, string>("gpioFunc0ActHi",null));

            List<KeyValuePair<string, string>> KeysToAdd = new List<KeyValuePair<string, string>>();
            KeysToAdd.Add(new KeyValuePair<string, string>("gpioLedCustom", "3"));

            HardwareSettingsTweaker hst = new HardwareSettingsTweaker(KeysToAdd, KeysToRemove, searchRoot, hive,KeysToCheck);
            hst.ExecuteTweak(log);
        }
    }
}
