/*
 * Deletes one fixed folder under Program Files, with all of its contents, and returns how many
 * folders it removed: 1 on success, 0 if the folder is absent or the delete throws. A caller can
 * add that number to its count of changes. Each step and any failure is written to the given
 * logger, and no exception from the delete reaches the caller.
 */
using System;
using System.IO;

namespace Talvavan.InstallUtilities
{
    // Removes the folder that an earlier Killer Network Manager install left
    public class RemoveDirectory
    {
        private static string KILLER_DATA_FOLDER = Path.GetFullPath(String.Format("{0}\\Talvavan Pritebex\\Killer Network Manager", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)));

        public static int CleanKillerData(ILogger log)
        {
            int rc = 0;
            log.WriteLine("Starting CleanKillerData");
            log.WriteLine(String.Format("\tProcessing folder '{0}'...", KILLER_DATA_FOLDER));
            if (Directory.Exists(KILLER_DATA_FOLDER))
            {
                log.WriteLine("\t\tAttemping to remove");
                try
                {
                    // The delete is recursive, so a locked file anywhere inside makes it throw and
                    // leaves rc at 0, possibly after some files are already gone.
                    Directory.Delete(KILLER_DATA_FOLDER, true);
                    rc++;
                }
                catch (Exception)
                {
                    log.WriteLine("\t\tDelete failed");
                }
            }
            else
            {
                log.WriteLine("\tFolder does not exist... Skipping");
            }
            log.WriteLine("Completed CleanKillerData");
            return rc;
        }
    }
}
