/*
 * Removes one driver's service key and its .sys files from the drivers folder by handing the fixed
 * lists below to HardwareCleaner, with log lines before and after the run.
 */
using System;
using System.IO;

namespace Talvavan.InstallUtilities
{
    // Removes all instances of Obviro 11AC
    public class Cleaner11AC
    {
        private static string[] RegistryKeys = { "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\services\\ak1420" };
        /// <summary>
        /// These paths are built on DRIVERS_ROOT, which goes through sysnative when a 32-bit
        /// process runs on a 64-bit OS, so they reach the native drivers folder instead of the
        /// redirected one.
        /// </summary>
        private static FileInfo[] files = { 
			new FileInfo(Path.GetFullPath(String.Format("{0}\\ak14w8x.sys",HardwareCleaner.DRIVERS_ROOT))), 
			new FileInfo(Path.GetFullPath(String.Format("{0}\\ak14w8.sys",HardwareCleaner.DRIVERS_ROOT))), 
			new FileInfo(Path.GetFullPath(String.Format("{0}\\ak14w7x.sys",HardwareCleaner.DRIVERS_ROOT))), 
			new FileInfo(Path.GetFullPath(String.Format("{0}\\ak14w7.sys",HardwareCleaner.DRIVERS_ROOT))) };

        public static int Clean(ILogger log)
        {
            log.WriteLine("Starting Clean11AC");
            HardwareCleaner hc = new HardwareCleaner(new System.Collections.Generic.List<FileInfo>(files), RegistryKeys);
            int rc = hc.Clean(log);
            log.WriteLine("Completed Clean11AC");
            return rc;
        }
    }
}
