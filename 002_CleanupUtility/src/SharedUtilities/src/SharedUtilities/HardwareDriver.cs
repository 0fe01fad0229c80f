using System.Linq;
using System.IO;
using System.Collections.Generic;

namespace Talvavan.InstallUtilities
{
    // Simple class to track a hardware intervace and its contents
    class HardwareDriver
    {
        /// <summary>
        /// Set only by detectHardware. Instances built any other way have null Contents and
        /// FileName.
        /// </summary>
        private string _contents;
        private FileInfo _FileName;

        public string Contents
        {
            get
            {
                return _contents;
            }
        }

        public FileInfo FileName
        {
            get
            {
                return _FileName;
            }
        }

        /// <summary>
        /// Returns a list of HardwareDriver objects for the specified directory
        /// </summary>
        /// <param name="root">Directory from which to populate the list from</param>
        /// <param name="pattern">File pattern to find files for</param>
        /// <param name="so">Search type to use to populate the list (i.e. limit to top or not)</param>
        /// <returns></returns>
        public static HardwareDriver[] detectHardware (string root, string pattern, SearchOption so)
        {
            List<HardwareDriver> rc = new List<HardwareDriver>();
            var di = new DirectoryInfo(root);
            // GetFiles throws if the directory does not exist. StreamReader detects a byte order
            // mark and otherwise reads the file as UTF-8.
            foreach (var fi in di.GetFiles(pattern, so))
            {
                HardwareDriver driver = new HardwareDriver();
                driver._FileName = fi;
                StreamReader sr = new StreamReader(fi.FullName);
                driver._contents = sr.ReadToEnd();
                sr.Close();
                rc.Add(driver);
            }

            // Returns an empty array when no files match the pattern.
            return rc.ToArray();
        }

        /// <summary>
        /// Handles attempting to remove the driver from the system.
        /// </summary>
        /// <returns>Returns the result from pnputil.exe to the caller
        /// refer to results in the 4000-4099 ranges in the error list
        /// to determine specific error types.</returns>
        public int removeDriver(ILogger log)
        {
            PnPUtil pnpUtil = new PnPUtil();
            // Only the INF file name is passed, such as "oem12.inf", which is how pnputil
            // identifies a published driver package.
            return pnpUtil.DeleteDriver(log, this.FileName.Name, true);
        }
    }
}
