/*
 * Edits registry values in each direct subkey of one search path. A subkey qualifies when any
 * match pair names a value that is present in it and whose data, as a string, equals the pair's
 * value exactly. In a qualifying subkey, listed values are deleted first and then string values
 * are written, so a name in both lists ends up with the added value. ExecuteTweak logs the plan,
 * opens the hive and walks the subkeys, catching failures one subkey at a time so the rest still
 * run.
 */
using System;
using Microsoft.Win32;

namespace Talvavan.InstallUtilities
{
    using System.Collections.Generic;
    public class HardwareSettingsTweaker
    {
        /// <summary>
        /// On a 64-bit OS the 64-bit view is forced, so a 32-bit process is not redirected to the
        /// WOW6432Node copy; otherwise the 32-bit view is the only one.
        /// </summary>
        private static RegistryView registryView = (Environment.Is64BitOperatingSystem) ? RegistryView.Registry64 : RegistryView.Registry32;
        /// <summary>
        /// Each pair holds a value name and its string data; in keysToRemove, null data means
        /// delete the value whatever it holds.
        /// </summary>
        private List<KeyValuePair<string, string>> keysToAdd, keysToRemove;
        private string SearchRoot;
        private RegistryHive hive;
        private List<KeyValuePair<string, string>> keysToMatch;

        public HardwareSettingsTweaker(
            List<KeyValuePair<string, string>> keysToAdd,
            List<KeyValuePair<string, string>> keysToRemove,
            string SearchRoot,
            RegistryHive hive,
            List<KeyValuePair<string, string>> keysToMatch            
            )
        {
            this.keysToAdd = keysToAdd;
            this.keysToRemove = keysToRemove;
            this.hive = hive;
            this.keysToMatch = keysToMatch;
            this.SearchRoot = SearchRoot;
        }

        public void ExecuteTweak(ILogger log)
        {
            log.WriteLine("\tProcessing Registry Tweaks");
            log.WriteLine("\tSearching under hive \"{0}\" path \"{1}\"",hive.ToString(), SearchRoot);
            log.WriteLine("");
            log.WriteLine("\tSearching for entries");
            foreach (var i in keysToMatch)
            {
                log.WriteLine("\t\t{0} -> {1}",i.Key,i.Value);
            }
            log.WriteLine("");
            log.WriteLine("\tRemoving keys");
            foreach (var i in keysToRemove)
            {
                log.WriteLine("\t\t{0} -> {1}",i.Key,i.Value==null?"<any value>":i.Value);
            }
            log.WriteLine("");
            log.WriteLine("\tAdding keys");
            foreach (var i in keysToAdd)
            {
                log.WriteLine("\t\t{0} -> {1}", i.Key,i.Value==null?"<no value>":i.Value);
            }
            log.WriteLine("");

            log.WriteLine("\tOpening hive {0}", hive.ToString());
            RegistryKey hiveKey = RegistryKey.OpenBaseKey(hive, registryView);
            if (hiveKey == null)
            {
                log.WriteLine("An Error occurred opening the hive");
                return;
            }
            log.WriteLine("\tOpening path {0}", SearchRoot);

            // Open the key that contains the subkeys we need to search for
            RegistryKey searchRoot = hiveKey.OpenSubKey(SearchRoot, true);
            if (searchRoot == null)
            {
                log.WriteLine("\tSearchRoot does not appear to exist, returning");
                log.WriteLine("\tCompleted Registry Tweaks");
                return;
            }

            log.WriteLine("\tBeginning examination of subkeys");
            // Each subkey has its own try, so a subkey that cannot be opened writable or read only
            // logs the exception message, and the loop moves on.
            foreach (var subKeyName in searchRoot.GetSubKeyNames())
            {
                log.WriteLine("\tInspecting subkey {0}", subKeyName);
                try
                {
                    RegistryKey subKey = searchRoot.OpenSubKey(subKeyName, true);
                    string[] valueNames = subKey.GetValueNames();
                    // The names are sorted once so that BinarySearch can test whether a value
                    // exists. The array is a snapshot and is not refreshed after the deletes
                    // below.
                    Array.Sort(valueNames);
                    foreach (var anyMatchCriteria in keysToMatch)
                    {
                        log.WriteLine("\tChecking for key {0} value {1}", anyMatchCriteria.Key, anyMatchCriteria.Value==null?"":anyMatchCriteria.Value);
                        // Data is compared ordinally and with case: for the pair
                        // (MatchingDeviceId, pci\ven_x), stored data of PCI\VEN_X does not match.
                        // A match pair with null data never matches existing data.
                        if (Array.BinarySearch(valueNames, anyMatchCriteria.Key) >= 0 && string.Equals(anyMatchCriteria.Value,subKey.GetValue(anyMatchCriteria.Key).ToString()))
                        {
                            log.WriteLine ("\t\tLocated key {0}", anyMatchCriteria.Key);
                            log.WriteLine("\t\tProcessing keys to remove");
                            foreach (var remove in keysToRemove)
                            {
                                log.WriteLine("\t\tChecking for key {0} -> {1}",remove.Key,remove.Value==null?"":remove.Value);
                                if (Array.BinarySearch(valueNames, remove.Key) >= 0)
                                {
                                    // A null remove value acts as a wildcard; otherwise the stored
                                    // data must equal it exactly.
                                    if (remove.Value == null || string.Equals(remove.Value,subKey.GetValue(remove.Key).ToString()))
                                    {
                                        log.WriteLine("\t\tMatched {0} -> {1}", remove.Key, remove.Value == null ? "" : remove.Value);
                                        subKey.DeleteValue(remove.Key);
                                    }
                                }
                            }

                            foreach (var add in keysToAdd)
                            {
                                log.WriteLine("\t\tAdding {0} -> {1}", add.Key, add.Value == null ? "" : add.Value);
                                 // The value is always written as REG_SZ and replaces any existing
                                 // value of the same name.
                                 subKey.SetValue(add.Key, add.Value, RegistryValueKind.String);
                            }
                            // Stopping at the first criterion that matches means the removes and
                            // adds run at most once per subkey.
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    log.WriteLine(e.Message);
                }
            }

            log.WriteLine("\tCompleted Registry Tweaks");
        }
    }
}
