using System;
using System.Diagnostics;

namespace Talvavan.InstallUtilities
{
    // Runs Windows' pnputil.exe, which manages the driver store
    class PnPUtil
    {
        /// <summary>
        /// A 32-bit process on 64-bit Windows is redirected from system32 to SysWOW64, and
        /// sysnative reaches the 64-bit pnputil instead.
        /// </summary>
        private static string PNPUTIL = String.Format("{0}\\{1}\\pnputil.exe", Environment.GetEnvironmentVariable("WINDIR"), (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess) ? "sysnative" : "system32");

        /// <summary>
        /// Deletes a driver package (oem*.inf) from the driver store.
        /// </summary>
        /// <returns>pnputil's exit code</returns>
        public int DeleteDriver(ILogger log, string infName, bool force)
        {
            ProcessStartInfo psi = new ProcessStartInfo(PNPUTIL, String.Format("/delete-driver {0}{1}", infName, force ? " /force" : ""));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.CreateNoWindow = true;
            log.WriteLine(String.Format("\t\tRunning {0} {1}", psi.FileName, psi.Arguments));
            Process p = Process.Start(psi);
            // Output is read to the end before waiting, so a full pipe cannot stall pnputil while
            // we wait for it.
            log.WriteLine(p.StandardOutput.ReadToEnd().TrimEnd());
            p.WaitForExit();
            return p.ExitCode;
        }
    }
}
