/*
 * Runs InstallPrepTool.exe through StandIn against seeded driver files, service keys, driver
 * packages in the inf folder and a leftover folder. The tests check the exit code, the output and
 * what is left afterwards. They show that an installed product blocks all cleanup, that each kind
 * of leftover is removed, and that packages from another provider or of another version stay. A
 * driver file that cannot be deleted is queued for deletion at the next start.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Talvavan.InstallUtilities.Tests
{
    public class InstallPrepToolTests
    {
        const string Uninstall = "HKLM\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\";
        const string Services = "HKLM\\SYSTEM\\CurrentControlSet\\services\\";
        const string KnmKey = "HKCU\\Software\\Talvavan\\KNM";
        /// <summary>
        /// The {ProgramFiles} placeholder is resolved by StandIn.PathOf, not by Windows.
        /// </summary>
        const string KillerFolder = "{ProgramFiles}\\Talvavan Pritebex\\Killer Network Manager";
        // One driver file and one service key of each cleaner: 11AC, filter driver, Jupiter, LOM8161, Killer service
        static readonly string[] DriverFiles = { "ak14w8.sys", "bflwfx64.sys", "Ak27x64.sys", "e22w8x64.sys" };
        /// <summary>
        /// There are five keys and four files because the last cleaner has a service key but no
        /// driver file here.
        /// </summary>
        static readonly string[] ServiceKeys = { "ak1420", "BfLwf", "akw8x64", "Ke2200", "Talvavan Pritebex Killer Service V2" };

        /// <summary>
        /// These build paths inside the StandIn root: driver files under system32\drivers and
        /// packages under the inf folder.
        /// </summary>
        static string Driver(StandIn w, string name) { return w.PathOf("%WINDIR%\\system32\\drivers\\" + name); }
        static string Inf(StandIn w, string name) { return Path.Combine(w.PathOf("%WINDIR%\\inf"), name); }

        [Fact]
        public void InstalledProductRefusesCleanup()
        {
            using (StandIn w = new StandIn())
            {
                w.Key(Uninstall + "{7B2E9A11-0C4D-4F55-9E1A-2B3C4D5E6F70}", "DisplayName", "Talvavan Pritebex Killer Network Manager");
                File.WriteAllText(Driver(w, "ak14w8.sys"), "");
                w.Key(Services + "ak1420");

                // Exit code 255 marks refused cleanup, and the two checks below confirm that the
                // seeded file and key survive.
                Assert.Equal(255, w.Run("InstallPrepTool.exe"));
                Assert.Contains("Detected \"Talvavan Pritebex Killer Network Manager\" is installed. Cleanup will not be performed", w.Output);
                Assert.True(File.Exists(Driver(w, "ak14w8.sys")));
                Assert.True(Directory.Exists(w.KeyDir(Services + "ak1420")));
            }
        }

        [Fact]
        public void EveryLeftoverIsRemovedAndARebootAsked()
        {
            using (StandIn w = new StandIn())
            {
                w.Key(Uninstall + "OtherProduct", "DisplayName", "Another Product");
                foreach (string f in DriverFiles)
                    File.WriteAllText(Driver(w, f), "");
                foreach (string k in ServiceKeys)
                    w.Key(Services + k, "Start", "3");
                w.Key(KnmKey);
                // This ImagePath is what makes the L1C key a leftover; the next test's
                // e1d65x64.sys ImagePath is kept.
                w.Key(Services + "L1C", "ImagePath", "system32\\DRIVERS\\e22w7x64.sys");
                // oem1 is matched by the description in its Strings section, and oem2 by provider
                // and driver version; oem3 and oem4 below differ in provider and version and stay.
                File.WriteAllText(Inf(w, "oem1.inf"), "[Strings]\nDesc = \"Talvavan Pritebex Bandwidth Control\"\n");
                File.WriteAllText(Inf(w, "oem2.inf"), "[Version]\nProvider = Killer\nDriverVer = 05/12/2014,8.0.2.14\n");
                Directory.CreateDirectory(w.PathOf(KillerFolder + "/Data"));
                File.WriteAllText(w.PathOf(KillerFolder + "/Data/settings.xml"), "");

                // Exit code 10 goes with a reboot being required and 0 with none. LOG=prep.log
                // sends all output to that file, which ends up in Dir, so the console stays empty.
                Assert.Equal(10, w.Run("InstallPrepTool.exe", "LOG=prep.log"));
                Assert.Equal("", w.Output);
                string log = File.ReadAllText(Path.Combine(w.Dir, "prep.log"));
                Assert.Contains("Removing hardware oem1.inf", log);
                Assert.Contains("Removing hardware oem2.inf", log);
                Assert.Contains("Completed CleanKillerData", log);
                // files, keys, inf oem1, the folder and L1C count; LOM8161 does not count the driver packages it removes
                Assert.Contains("13 changes were made, a reboot is required", log);
                // The 13 expected above is made up of 4 driver files, 5 service keys, the KNM key,
                // oem1, the folder and L1C.
                Assert.All(DriverFiles, f => Assert.False(File.Exists(Driver(w, f))));
                Assert.All(ServiceKeys.Concat(new[] { "L1C" }), k => Assert.False(Directory.Exists(w.KeyDir(Services + k))));
                Assert.False(Directory.Exists(w.KeyDir(KnmKey)));
                Assert.Empty(Directory.GetFiles(w.PathOf("%WINDIR%\\inf")));
                Assert.False(Directory.Exists(w.PathOf(KillerFolder)));
            }
        }

        [Fact]
        public void WhatIsNotALeftoverStaysAndNeedsNoReboot()
        {
            using (StandIn w = new StandIn())
            {
                File.WriteAllText(Inf(w, "oem3.inf"), "[Version]\nProvider = Another Maker\nDriverVer = 05/12/2014,8.0.2.14\n");
                File.WriteAllText(Inf(w, "oem4.inf"), "[Version]\nProvider = Killer\nDriverVer = 05/12/2015,8.1.0.1\n");
                w.Key(Services + "L1C", "ImagePath", "system32\\DRIVERS\\e1d65x64.sys");

                // An unknown argument is reported on standard error but does not change the exit
                // code.
                Assert.Equal(0, w.Run("InstallPrepTool.exe", "FOO"));
                Assert.Contains("Unknown argument \"FOO\"", w.Errors);
                Assert.Contains("0 changes were made, no reboot is required", w.Output);
                Assert.Equal(2, Directory.GetFiles(w.PathOf("%WINDIR%\\inf")).Length);
                Assert.Equal("system32\\DRIVERS\\e1d65x64.sys", w.Values(Services + "L1C")["ImagePath"]);
            }
        }

        [Fact]
        public void LockedDriverFileIsDeletedOnceAtTheNextStart()
        {
            using (StandIn w = new StandIn())
            {
                File.WriteAllText(Driver(w, "athr.sys"), "");
                // chattr +i makes the file immutable, so the tool's delete fails and it has to
                // fall back to a RunOnce entry.
                Process.Start("chattr", "+i '" + Driver(w, "athr.sys") + "'").WaitForExit();

                Assert.Equal(10, w.Run("InstallPrepTool.exe"));
                Assert.Contains("1 changes were made, a reboot is required", w.Output);
                // Single() also checks that exactly one RunOnce value was written.
                var entry = w.Values("HKLM\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\RunOnce").Single();
                Assert.EndsWith("athr", entry.Key);
                Assert.Equal(w.PathOf("%WINDIR%\\system32\\cmd.exe") + " /c del \"" + Driver(w, "athr.sys") + "\"", entry.Value);
            }
        }
    }
}
