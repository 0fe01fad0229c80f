/*
 * Deletes a driver's .sys files and service key through HardwareCleaner. It then removes through
 * pnputil each oem*.inf in %WINDIR%\inf whose text contains one of two vendor strings and also the
 * fragment ",8.0.2.". Files go first, before the INF removals. Only HardwareCleaner's count is
 * returned; the pnputil results are logged but not added.
 */
using System;
using System.IO;
using System.Linq;

namespace Talvavan.InstallUtilities
{
    public class LOM8161Cleaner
    {
        private static string[] RegistryKeys = { "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\services\\Ke2200" };
        private static FileInfo[] files = { 
			new FileInfo(Path.GetFullPath(String.Format("{0}\\e22w8x64.sys",HardwareCleaner.DRIVERS_ROOT))), 
			new FileInfo(Path.GetFullPath(String.Format("{0}\\e22w8x86.sys",HardwareCleaner.DRIVERS_ROOT))), 
			new FileInfo(Path.GetFullPath(String.Format("{0}\\e22w7x64.sys",HardwareCleaner.DRIVERS_ROOT))), 
			new FileInfo(Path.GetFullPath(String.Format("{0}\\e22w7x86.sys",HardwareCleaner.DRIVERS_ROOT))) };

        public static int CleanLOM8161(ILogger log)
        {
            log.WriteLine("Starting CleanLOM8161");
            HardwareCleaner hc = new HardwareCleaner(new System.Collections.Generic.List<FileInfo>(files), RegistryKeys);
            int rc = hc.Clean(log);
            log.WriteLine("Completed CleanLOM8161");

            HardwareDriver[] drivers = HardwareDriver.detectHardware(Path.GetFullPath(String.Format("{0}\\inf", Environment.GetEnvironmentVariable("WINDIR"))), "oem*.inf", SearchOption.TopDirectoryOnly);
            log.WriteLine("Parsing Complete: drivers = " + drivers.Count());
            foreach (HardwareDriver driver in drivers)
            {
                // Both checks are case-sensitive substring tests on the whole INF text, so an INF
                // must pass the vendor check and the version fragment check to be removed.
                if (driver.Contents.Contains("Talvavan") || driver.Contents.Contains("Killer"))
                {
                    if (driver.Contents.Contains(",8.0.2."))
                    {
                        log.WriteLine(String.Format("Removing hardware {0}", driver.FileName.Name));
                        log.WriteLine("Result: {0}", driver.removeDriver(log));
                    }
                }
            }
            return rc;
        }
    }
}
