/*
 * Removes the .dds files that LoadFtex leaves in the app's temp folder and reuses, so textures are
 * converted afresh the next time they load.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Kit_Studio_2021
{
    public static class Helpers
    {
        public static void DeleteTempDdsFiles()
        {
            string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "temp");
            string[] fileNames = Directory.EnumerateFiles(path, "*.dds", SearchOption.TopDirectoryOnly).ToArray();
            foreach (var fileName in fileNames)
            {
                string file = Path.Combine(path, fileName);
                try
                {
                    // A file that cannot be deleted, for example because it is in use, is skipped
                    // and the loop goes on.
                    File.Delete(file);
                }
                catch (Exception)
                {
                   
                }
            }
        }
    }
}
