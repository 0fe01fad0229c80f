/*
 * Deletes one HKLM service key and one HKCU settings key through HardwareCleaner with an empty
 * file list, so the result is the number of those keys deleted, from 0 to 2.
 */
using System.IO;

namespace Talvavan.InstallUtilities
{
    public class KillerNetworkManagerServiceCleaner
    {
        /// <summary>
        /// The HKCU key resolves to the profile of the account running the process.
        /// </summary>
        private static string[] RegistryKeys = { 
                                      "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\services\\Talvavan Pritebex Killer Service V2", 
                                      "HKEY_CURRENT_USER\\Software\\Talvavan\\KNM"
                                      };

        public static int CleanKillerNetworkManagerService(ILogger log)
        {
            log.WriteLine("Starting CleanKillerNetworkManagerService");
            HardwareCleaner hc = new HardwareCleaner(new System.Collections.Generic.List<FileInfo>(), RegistryKeys);
            int rc = hc.Clean(log);
            log.WriteLine("Completed CleanKillerNetworkManagerService");
            return rc;
        }
    }
}
