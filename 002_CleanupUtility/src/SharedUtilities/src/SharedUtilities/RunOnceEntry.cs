/*
 * Writes one named command string under the machine-wide RunOnce key, opened in the 64-bit
 * registry view even from a 32-bit process, creating the key if it is missing; an existing value
 * with the same name is overwritten.
 */
using Microsoft.Win32;

namespace Talvavan.InstallUtilities
{
    // Commands that Windows runs once, at the next start
    public class RunOnceEntry
    {
        private const string RunOnceKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\RunOnce";

        public static void CreateRunOnceEntry(string name, string command)
        {
            RegistryKey runOnce = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey(RunOnceKey);
            runOnce.SetValue(name, command, RegistryValueKind.String);
            runOnce.Close();
        }
    }
}
