/*
 * Gives each test a private root folder under the temp path and runs commands inside it through
 * the repository's stubs/windows.sh, passing that folder first. Registry keys are folders, HKLM
 * under registry/LocalMachine and HKCU under home/.mono/registry/CurrentUser, each holding a
 * values.xml of string values. Tests seed keys with Key and read them with Values or KeyDir. The
 * constructor runs the script once with "true" before any seeding, and Dispose removes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml.Linq;

namespace Talvavan.InstallUtilities.Tests
{
    // A stand-in Windows of its own in a fresh temp folder, laid out by stubs/windows.sh
    public class StandIn : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
        public string Output, Errors;

        public StandIn()
        {
            Start("true");
        }

        // A file as the programs name it, e.g. "%WINDIR%\system32\drivers\x.sys" or "{ProgramFiles}\x"
        public string PathOf(string windowsPath)
        {
            // %WINDIR% maps to the Windows folder under Dir and {ProgramFiles} to Dir itself.
            return Path.Combine(Dir, windowsPath.Replace("%WINDIR%", "Windows").Replace("{ProgramFiles}", ""));
        }

        // The folder of a registry key, e.g. "HKLM\SYSTEM\x" or "HKCU\Software\x"
        public string KeyDir(string key)
        {
            string hive = key.StartsWith("HKLM\\") ? "registry/LocalMachine" : "home/.mono/registry/CurrentUser";
            // Substring(5) drops the four-letter hive name and its backslash, and any hive other
            // than HKLM goes to CurrentUser. For example, "HKLM\SYSTEM\X" gives
            // Dir/registry/LocalMachine/system/x.
            return Path.Combine(Dir, hive, key.Substring(5).ToLower().Replace('\\', '/'));
        }

        public void Key(string key, params string[] namesAndValues)
        {
            Directory.CreateDirectory(KeyDir(key));
            string values = "";
            // Arguments alternate name and value, so the count must be even. Only values are
            // XML-escaped, and the file is rewritten, replacing any values the key had.
            for (int i = 0; i < namesAndValues.Length; i += 2)
                values += String.Format("<value name=\"{0}\" type=\"string\">{1}</value>\n", namesAndValues[i], SecurityElement.Escape(namesAndValues[i + 1]));
            File.WriteAllText(Path.Combine(KeyDir(key), "values.xml"), "<values>\n" + values + "</values>\n");
        }

        public Dictionary<string, string> Values(string key)
        {
            string file = Path.Combine(KeyDir(key), "values.xml");
            // A key without values.xml reads as an empty dictionary instead of throwing.
            if (!File.Exists(file))
                return new Dictionary<string, string>();
            return XDocument.Load(file).Root.Elements("value").ToDictionary(v => (string)v.Attribute("name"), v => v.Value);
        }

        // Runs a program of the test's output folder under mono in the stand-in, as a user does
        public int Run(string program, params string[] args)
        {
            // Arguments are joined with spaces and not quoted, so each must be a single word.
            return Start(String.Format("mono \"{0}\" {1}", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program), String.Join(" ", args)));
        }

        private int Start(string command)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder to the first ancestor that holds
            // stubs/windows.sh.
            while (!File.Exists(Path.Combine(root, "stubs", "windows.sh")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(root, "stubs", "windows.sh"), String.Format("\"{0}\" {1}", Dir, command));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            Process p = Process.Start(psi);
            // Standard error is drained asynchronously while standard output is read, so a child
            // that fills one pipe cannot block and hang the run.
            var errors = p.StandardError.ReadToEndAsync();
            Output = p.StandardOutput.ReadToEnd();
            Errors = errors.Result;
            p.WaitForExit();
            return p.ExitCode;
        }

        public void Dispose()
        {
            // Clears the immutable flag set by the locked-file test; the recursive delete cannot
            // remove such a file without this.
            Process.Start("chattr", String.Format("-R -i '{0}'", Dir)).WaitForExit();
            Directory.Delete(Dir, true);
        }
    }
}
