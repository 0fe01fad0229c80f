using System;
using Talvavan.InstallUtilities;

namespace CleanupUtilityExample
{
    // Uses the library as a caller does: logs to the console, detects ASUS hardware, runs the Jupiter tweak
    class Program
    {
        static void Main(string[] args)
        {
            TextLogger log = new TextLogger(Console.Out);
            log.WriteLine("ASUS hardware: {0}", DetectASUSHardware.isASUSHardware(log));
            JupiterHardwareSettingsTweaker.ExecuteTweak(log);
            // Closed only after both steps have written their lines.
            log.Close();
        }
    }
}
