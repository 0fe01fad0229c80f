/*
 * Removes a family of driver services and their .sys files by passing the fixed lists below to
 * HardwareCleaner. HardwareCleaner deletes each file that exists, scheduling locked ones for after
 * reboot, and then deletes each service key. The return value is HardwareCleaner's count of files
 * handled plus keys deleted; entries that are already absent add nothing.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace Talvavan.InstallUtilities
{
    public class JupiterCleaner
    {
        /// <summary>
        /// Each entry must start with HKEY_LOCAL_MACHINE\ or HKEY_CURRENT_USER\ spelled exactly as
        /// in HardwareCleaner; any other prefix, such as HKLM\, is logged as a warning and skipped.
        /// </summary>
        private static string[] RegistryKeys = { 
                                      "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\services\\akw8x64",
                                      "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\services\\akw8x86",
                                      "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\services\\ak27x64",
                                      "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\services\\ak27x86",
                                      "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\services\\akwbx",
                                      "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\services\\akwbx86",
                                      "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\services\\athr"
                                      };
        /// <summary>
        /// Files are checked in array order. A file that cannot be deleted gets a RunOnce value
        /// named delete_ plus its base name, for example delete_athr for athr.sys.
        /// </summary>
        private static FileInfo[] files = { 
			new FileInfo(Path.GetFullPath(String.Format("{0}\\akw8x64.sys",HardwareCleaner.DRIVERS_ROOT))), 
			new FileInfo(Path.GetFullPath(String.Format("{0}\\akw8x86.sys",HardwareCleaner.DRIVERS_ROOT))), 
			new FileInfo(Path.GetFullPath(String.Format("{0}\\Ak27x64.sys",HardwareCleaner.DRIVERS_ROOT))), 
			new FileInfo(Path.GetFullPath(String.Format("{0}\\Ak27x86.sys",HardwareCleaner.DRIVERS_ROOT))), 
			new FileInfo(Path.GetFullPath(String.Format("{0}\\akwbx86.sys",HardwareCleaner.DRIVERS_ROOT))), 
			new FileInfo(Path.GetFullPath(String.Format("{0}\\akwbx86.sys",HardwareCleaner.DRIVERS_ROOT))), 
			new FileInfo(Path.GetFullPath(String.Format("{0}\\athr.sys",HardwareCleaner.DRIVERS_ROOT))), 
			new FileInfo(Path.GetFullPath(String.Format("{0}\\athrx.sys",HardwareCleaner.DRIVERS_ROOT))), 
			new FileInfo(Path.GetFullPath(String.Format("{0}\\athw8.sys",HardwareCleaner.DRIVERS_ROOT))), 
			new FileInfo(Path.GetFullPath(String.Format("{0}\\athw8x.sys",HardwareCleaner.DRIVERS_ROOT))), 
			new FileInfo(Path.GetFullPath(String.Format("{0}\\athwb.sys",HardwareCleaner.DRIVERS_ROOT))), 
			new FileInfo(Path.GetFullPath(String.Format("{0}\\athwbx.sys",HardwareCleaner.DRIVERS_ROOT))) };

        public static int CleanJupiter(ILogger log)
        {
            log.WriteLine("Starting CleanJupiter");
            HardwareCleaner hc = new HardwareCleaner(new System.Collections.Generic.List<FileInfo>(files), RegistryKeys);
            int rc = hc.Clean(log);
            log.WriteLine("Completed CleanJupiter");
            return rc;
        }
    }
}
