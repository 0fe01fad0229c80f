/*
 * Prepares a machine for installation by clearing leftovers of earlier installs, but only when
 * none of a fixed set of products is still registered. Main reads the command-line arguments
 * first, and a LOG= argument sends all console output to a file. It then runs Clean and closes
 * that output. Clean scans the uninstall entries under HKLM and returns -1 at the first
 * DisplayName found in the list. Otherwise it runs a fixed sequence of cleaners, adds up the
 * change counts they return, and gives 10 if the total is positive, else 0.
 */
using System;
using System.IO;
using Talvavan.InstallUtilities;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace InstallPrepTool
{
   class Program
   {
      /// <summary>
      /// Exact DisplayName strings that block cleanup. The list lookup compares whole strings and
      /// is case-sensitive.
      /// </summary>
      static String[] DISPLAY_NAMES_TO_CHECK = {
         "Talvavan Pritebex 11AC Drivers",
         "Talvavan Pritebex Bandwidth Control Filter Driver",
         "Talvavan Pritebex Killer E220x Drivers",
         "Talvavan Pritebex Killer Network Manager",
         "Talvavan Pritebex Killer Wireless-N Drivers"
      };

      private static String PROGRAM_FILES_FOLDER = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
      private static String TALVAVAN_INSTALLDIR = Path.GetFullPath(String.Format("{0}\\Talvavan Pritebex\\Killer Network Manager", PROGRAM_FILES_FOLDER));

      private const string LOG_ARG = "LOG=";

      private const string IS_INSTALLED_REGISTRY_BASE = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
      private const string IS_INSTALLED_DISPLAY_NAME = @"DisplayName";

      /// <summary>
      /// Exit codes for the caller: 10 means at least one change was made and a reboot is needed.
      /// </summary>
      private const int RETURN_NO_ERROR = 0;
      private const int RETURN_ERROR = -1;
      private const int RETURN_REBOOT_REQUIRED = 10;

      static int Main(string[] args)
      {
         foreach (string arg in args)
         {
            if (arg == null)
               continue;
            string trimmed = arg.Trim();
            if (trimmed.StartsWith(LOG_ARG))
            {
               // Tracefile name is from inside trimmed string, after the =
               string[] splarg = new String[] { LOG_ARG };
               int logPathStart = trimmed.IndexOf("=")+1;
               // Worked example: for LOG=C:\logs\a.txt, logPathStart is 4 and the last backslash
               // is at 11, so logDirLength is 7 and the directory part is C:\logs.
               int logDirLength = trimmed.LastIndexOf("\\") - LOG_ARG.Length;
               // Create non-existing directories in log path
               if (logPathStart > 0 && logDirLength > 0)
               {
                  string trimmedDirs = trimmed.Substring(logPathStart, logDirLength);
                  if (!Directory.Exists(trimmedDirs))
                  {
                     Directory.CreateDirectory(trimmedDirs);
                  }
               }
               // The text after LOG= names the log file. If LOG= is given more than once, each one
               // redirects output again, so the last one wins.
               TextWriter tw = new StreamWriter(trimmed.Split(splarg, StringSplitOptions.RemoveEmptyEntries)[0]);
               Console.SetOut(tw);
            }
            else
            {
               Console.Error.WriteLine("\tUnknown argument \"{0}\"", trimmed);
            }
         }

         int returnVal = Clean();
         // Closing flushes the redirected writer so the log file is complete before the exit code
         // goes back.
         Console.Out.Close();
         return returnVal;
      }
      static int Clean()
      {// Retrieve all the subkey names for the specified key
         List<String> sortedDisplayNamesToCheck = new List<String>(DISPLAY_NAMES_TO_CHECK);
         sortedDisplayNamesToCheck.Sort();
         RegistryKey localMachineRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
         localMachineRegistryKey = localMachineRegistryKey.OpenSubKey(IS_INSTALLED_REGISTRY_BASE);
         // A single matching DisplayName ends the whole run here, before any cleaner has changed
         // anything.
         foreach (string subkeyname in localMachineRegistryKey.GetSubKeyNames())
         {
            Console.WriteLine("Checking: HLKM\\{0}\\{1}", IS_INSTALLED_REGISTRY_BASE, subkeyname);
            RegistryKey localMachineSubkey = localMachineRegistryKey.OpenSubKey(subkeyname);
            // Entries with no DisplayName value are skipped. The value is formatted into a string,
            // so non-string values can still be compared.
            if (localMachineSubkey.GetValueNames().Contains(IS_INSTALLED_DISPLAY_NAME))
            {
               string displayName = String.Format("{0}", localMachineSubkey.GetValue(IS_INSTALLED_DISPLAY_NAME));
               Console.WriteLine("DisplayName: {0}", displayName);
               if (sortedDisplayNamesToCheck.Contains(displayName))
               {
                  Console.WriteLine("Detected \"{0}\" is installed. Cleanup will not be performed", displayName);
                  return RETURN_ERROR;
               }
            }
         }
         Console.WriteLine("No installatioans appear to be present. Starting cleanup...");
         TextLogger consoleLogger = new TextLogger(Console.Out);
         int changeCount = 0;
         // Cleaners run in this fixed order, and each one returns how many changes it made. The
         // running total decides whether a reboot is reported.
         changeCount += Cleaner11AC.Clean(consoleLogger); 
         Console.WriteLine("ChangeCount is now: {0}", changeCount);
         changeCount += FilterDriverCleaner.RemoveFilterDriverFromCache(consoleLogger); 
         Console.WriteLine("ChangeCount is now: {0}", changeCount);
         changeCount += JupiterCleaner.CleanJupiter(consoleLogger); 
         Console.WriteLine("ChangeCount is now: {0}", changeCount);
         changeCount += KillerNetworkManagerServiceCleaner.CleanKillerNetworkManagerService(consoleLogger); 
         Console.WriteLine("ChangeCount is now: {0}", changeCount);
         changeCount += LOM8161Cleaner.CleanLOM8161(consoleLogger); 
         Console.WriteLine("ChangeCount is now: {0}", changeCount);
         changeCount += RemoveDirectory.CleanKillerData(consoleLogger);
         Console.WriteLine("ChangeCount is now: {0}", changeCount);
         changeCount += L1CCleaner.L1CClean(consoleLogger);
         Console.WriteLine("ChangeCount is now: {0}", changeCount);

         if (changeCount > 0)
         {
            Console.WriteLine("{0} changes were made, a reboot is required", changeCount);
            return RETURN_REBOOT_REQUIRED;
         }
         else
         {
            Console.WriteLine("{0} changes were made, no reboot is required", changeCount);
            return RETURN_NO_ERROR;
         }
      }
   }
}
