/*
 * Uninstalls a filter driver in two passes. First, each top-level oem*.inf under %WINDIR%\inf
 * whose text contains the quoted display name is removed through pnputil. Then HardwareCleaner
 * deletes the leftover .sys files and the BfLwf service key. The total adds one per matched INF to
 * HardwareCleaner's count, whatever pnputil returned.
 */
using System;
using System.IO;

namespace Talvavan.InstallUtilities
{
    // removes all instances of Obviro filter drivers due to Obviro service is stuck and cannot remove them.
    public class FilterDriverCleaner
    {
        private static string[] RegistryKeys = { "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\services\\BfLwf" };
        private static FileInfo[] files = { 
			new FileInfo(Path.GetFullPath(String.Format("{0}\\bwcW8x64.sys",HardwareCleaner.DRIVERS_ROOT))), 
			new FileInfo(Path.GetFullPath(String.Format("{0}\\bwcW8x86.sys",HardwareCleaner.DRIVERS_ROOT))), 
			new FileInfo(Path.GetFullPath(String.Format("{0}\\bflwfx64.sys",HardwareCleaner.DRIVERS_ROOT))), 
			new FileInfo(Path.GetFullPath(String.Format("{0}\\bflwfx86.sys",HardwareCleaner.DRIVERS_ROOT))) };

        // Called from custom action during install
        public static int RemoveFilterDriverFromCache(ILogger log)
        {
            // Delete the hardware
            int rc = 0;
            log.WriteLine("Starting RemoveFilterDriverFromCache");
            // Each INF found is read whole into Contents so the loop below can run a substring
            // search on it; subfolders are not searched.
            HardwareDriver[] drivers = HardwareDriver.detectHardware(Path.GetFullPath(String.Format("{0}\\inf",Environment.GetEnvironmentVariable("WINDIR"))), "oem*.inf", SearchOption.TopDirectoryOnly);
            log.WriteLine("Parsing Complete");
            foreach (HardwareDriver driver in drivers)
            {
                // This is an exact, case-sensitive substring check that includes the double
                // quotes, so an unquoted occurrence of the name does not match.
                if (driver.Contents.Contains("\"Talvavan Pritebex Bandwidth Control\""))
                {
                    log.WriteLine(String.Format("Removing hardware {0}", driver.FileName.Name));
                    log.WriteLine("Result: {0}", driver.removeDriver(log));
                    // This is counted even when pnputil reports an error code.
                    rc++;
                }
            }

            // Remove the files and registry keys

            HardwareCleaner hc = new HardwareCleaner(new System.Collections.Generic.List<FileInfo>(files), RegistryKeys);
            rc += hc.Clean(log);

            log.WriteLine("Completed RemoveFilterDriverFromCache");

            return rc;
        }
    }
}
