/*
 * Deletes the L1C service key only when its ImagePath points at one of the listed driver files, so
 * a service with that name that uses some other binary is left alone. HardwareCleaner.Clean
 * deletes every listed key that exists; this method checks the data first. It returns the number
 * of successful deletes.
 */
using System;
using Microsoft.Win32;

namespace Talvavan.InstallUtilities
{
    public class L1CCleaner
    {
        private static string[] RegistryKeys = { "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\services\\L1C" };
        /// <summary>
        /// These are value names read from the service key; the data of each one is tested against
        /// every file name in KeysToCheck.
        /// </summary>
        private static string[] KeyValuesToCheck = { "ImagePath" };
        private static string[] KeysToCheck = { "e22w7x64.sys", "e22w7x86.sys" };

        // Called from custom action during install
        public static int L1CClean(ILogger log)
        {
            int rc = 0;
            log.WriteLine("Starting L1CClean");
            // Process the registry keys
            log.WriteLine("\tProcessing RegistryKeys");
            foreach (string s in RegistryKeys)
            {
                log.WriteLine(String.Format("\tProcessing Key {0}", s));
                // Only HKLM entries are handled here; anything else falls to the warning branch.
                if (s.StartsWith(HardwareCleaner.HKEY_LOCAL_MACHINE))
                {
                    // Strip off the appendix portion
                    string key = s.Substring(HardwareCleaner.HKEY_LOCAL_MACHINE.Length);
                    log.WriteLine(String.Format("\t\tKey is {0}", key));

                    // Open the hive for the base service
                    RegistryKey baseKey = null;
                    // On a 64-bit OS the 64-bit view is opened explicitly, so the lookup sees the
                    // same key from a 32-bit or a 64-bit process.
                    if (Environment.Is64BitOperatingSystem)
                    {
                        // Explicitly ask for the 64bit portion
                        baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                            .OpenSubKey(key, true);

                    }
                    else
                    {
                        // Explictly ask for the 32bit (which is the only thing that should exit
                        baseKey = Registry.LocalMachine.OpenSubKey(key, true);
                    }

                    if (baseKey != null)
                    {
                        foreach (string keyValue in KeyValuesToCheck)
                        {
                            // GetValue returns null for a missing value, which skips the check;
                            // any other data is compared through ToString.
                            object data = baseKey.GetValue(keyValue);
                            if (data != null)
                            {
                                log.WriteLine("LocalKey: {0}; Value: {1}; Data: {2}", baseKey.ToString(), keyValue, data);
                                foreach (string nameToCheck in KeysToCheck)
                                {
                                    // This is a case-sensitive substring test: an ImagePath of
                                    // \SystemRoot\System32\drivers\e22w7x64.sys contains
                                    // e22w7x64.sys and triggers the delete, while E22W7X64.SYS
                                    // would not.
                                    if (data.ToString().Contains(nameToCheck))
                                    {
                                        log.WriteLine("Matched from ServiceBinaryValues '{0}'... deleting", nameToCheck);
                                        try
                                        {
                                            // The whole tree is deleted through a fresh 64-bit
                                            // HKLM handle, not through baseKey.
                                            RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).DeleteSubKeyTree(key);
                                            // This is counted only when DeleteSubKeyTree returns
                                            // without throwing.
                                            rc++;
                                            log.WriteLine("Deleted");
                                        }
                                        catch (Exception)
                                        {
                                            log.WriteLine("\t\tDelete Failed the key may have already been removed");
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        log.WriteLine("\t\tKey not located, skipping");
                    }
                }
                else
                {
                    log.WriteLine(String.Format("\t\tWARNING: Unable to determine hive for key {0}, skipping.", s));
                }
            }
            
            log.WriteLine("Completed L1CClean");

            return rc;
        }
    }
}
