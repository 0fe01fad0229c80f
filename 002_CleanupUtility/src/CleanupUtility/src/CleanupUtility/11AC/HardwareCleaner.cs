using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Talvavan.InstallUtilities
{
    /// <summary>
    /// Very small shell for handling cleaning up driver files.
    /// To keep things semi clean the files are deleted prior to attempting to delete the driver
    /// By removing them first when PnPUtil /delete-driver is called the devices using the 
    /// the drivers have already been removed and the driver files won't be pulled out of the
    /// driver cache.
    /// </summary>
    public class HardwareCleaner
    {
        /// <summary>
        /// The prefix includes the trailing backslash, so Substring leaves a path relative to the
        /// hive. For example, "HKEY_LOCAL_MACHINE\\SYSTEM\\X" becomes "SYSTEM\\X".
        /// </summary>
        public const string HKEY_LOCAL_MACHINE = "HKEY_LOCAL_MACHINE\\";
        public const string HKEY_CURRENT_USER = "HKEY_CURRENT_USER\\";

        /// <summary>
        /// On 64-bit Windows a 32-bit process is redirected from system32 to SysWOW64, and
        /// sysnative reaches the real 64-bit drivers folder. A 64-bit process, or any process on
        /// 32-bit Windows, uses system32 directly. This is evaluated once, when the type is first
        /// used.
        /// </summary>
        public static string DRIVERS_ROOT = Path.GetFullPath(String.Format("{0}\\{1}\\drivers",Environment.GetEnvironmentVariable("WINDIR"), (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess) ? "sysnative" : "system32"));
        public List<FileInfo> FilesToRemove { get; set; }
        public string[] RegistryKeysToRemove { get; set; }

        public HardwareCleaner(List<FileInfo> FilesToRemove, string[] RegistryKeysToRemove)
        {
            this.FilesToRemove = FilesToRemove;
            this.RegistryKeysToRemove = RegistryKeysToRemove;
        }

        /// <summary>
        /// Files are handled before registry keys. Each file deleted or scheduled through RunOnce
        /// adds one to the result, and so does each key deleted. Missing items and failed key
        /// deletes add nothing.
        /// </summary>
        public int Clean(ILogger log)
        {
            int rc = 0;
            log.WriteLine("\tProcessing FilesToRemove");
            foreach (FileInfo f in FilesToRemove)
            {
                log.WriteLine(String.Format("\tProcessing file '{0}'...", f.Name));
                if (f.Exists)
                {
                    log.WriteLine("\t\tAttemping to remove");

                    try
                    {
                        f.Delete();
                        rc++;
                    }
                    catch (Exception)
                    {
                        // If the files are locked we will need to remove it upon reboot
                        log.WriteLine("\t\tDelete failed creating RunOnce entry");
                        // Windows runs it as a 64-bit process, which has no sysnative folder
                        string toExecute = String.Format("{0}\\system32\\cmd.exe /c del \"{1}\"",Environment.GetEnvironmentVariable("WINDIR"), f.FullName.Replace("\\sysnative\\", "\\system32\\"));
                        // The entry name comes from the file name without its extension, so
                        // "ak14w8x.sys" gives "delete_ak14w8x". Two files that differ only by
                        // extension would share one entry name.
                        string keyName = String.Format("delete_{0}", Path.GetFileNameWithoutExtension(f.Name));
                        log.WriteLine(String.Format("\t\tCreating key '{0}' value '{1}'", keyName, toExecute));
                        RunOnceEntry.CreateRunOnceEntry(keyName, toExecute);
                        // A deletion deferred to reboot counts the same as an immediate one.
                        rc++;
                    }
                }
                else
                {
                    log.WriteLine("\tFile does not exist... Skipping");
                }
            }

            // Process the registry keys
            log.WriteLine("\tProcessing RegistryKeysToRemove");
            foreach (string s in RegistryKeysToRemove)
            {
                log.WriteLine(String.Format("\tProcessing Key {0}",s));
                // StartsWith here is case-sensitive, so "hkey_local_machine\\..." or the short
                // "HKLM\\..." falls through to the warning below.
                if (s.StartsWith(HKEY_LOCAL_MACHINE))
                {
                    // Strip off the appendix portion
                    string key = s.Substring(HKEY_LOCAL_MACHINE.Length);
                    log.WriteLine(String.Format("\t\tKey is {0}", key));

                    // Open the hive for the base service
                    RegistryKey baseKey = null;
                    // The explicit 64-bit view makes a 32-bit process see the same keys a 64-bit
                    // process would.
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

                    // The opened key is only used to test existence. The delete below opens its
                    // own base key.
                    if (baseKey != null)
                    {
                        log.WriteLine("\t\tKey located attempting delete");
                        try
                        {
                            RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).DeleteSubKeyTree(key);
                            rc++;
                        }
                        catch (Exception)
                        {
                            // Any exception, such as access denied, is logged and not counted, and
                            // the loop continues with the next key.
                            log.WriteLine("\t\tDelete Failed the key may have already been removed");
                        }
                    }
                    else
                    {
                        log.WriteLine("\t\tKey not located, skipping");
                    }
                }
                else if (s.StartsWith(HKEY_CURRENT_USER))
                {
                    // Strip off the appendix portion
                    string key = s.Substring(HKEY_CURRENT_USER.Length);

                    log.WriteLine(String.Format("\t\tKey is {0}", key));

                    // Open the hive for the base service
                    RegistryKey baseKey = null;
                    if (Environment.Is64BitOperatingSystem)
                    {
                        // Explicitly ask for the 64bit portion
                        baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64)
                            .OpenSubKey(key, true);

                    }
                    else
                    {
                        // Explictly ask for the 32bit (which is the only thing that should exit
                        baseKey = Registry.CurrentUser.OpenSubKey(key, true);
                    }

                    // Same handling as the HKEY_LOCAL_MACHINE branch, but against the current
                    // user's hive of the running process.
                    if (baseKey != null)
                    {
                        log.WriteLine("\t\tKey located attempting delete");
                        try
                        {
                            RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64).DeleteSubKeyTree(key);
                            rc++;
                        }
                        catch (Exception)
                        {
                            log.WriteLine("\t\tDelete Failed the key may have already been removed");
                        }
                    }
                    else
                    {
                        log.WriteLine("\t\tKey not located, skipping");
                    }
                }
                else
                {
                    // Keys with an unrecognised prefix are never counted.
                    log.WriteLine(String.Format("\t\tWARNING: Unable to determine hive for key {0}, skipping.", s));
                }
            }

            return rc;
        }
    }
}
