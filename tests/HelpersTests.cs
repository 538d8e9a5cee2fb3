/*
 * Checks that Helpers.DeleteTempDdsFiles removes only the .dds files from the temp folder beside
 * the assembly and leaves files with other extensions, such as .ftex, in place.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Kit_Studio_2021.Tests
{
    // The test uses the temp folder beside the test assembly, as the program does beside its exe.
    public class HelpersTests
    {
        private static readonly string TempFolder = Path.Combine(Path.GetDirectoryName(typeof(Helpers).Assembly.Location), "temp");

        [Fact]
        public void DeleteTempDdsFilesRemovesOnlyTheDdsFiles()
        {
            // The folder is wiped first so that files left by an earlier run cannot change the
            // listing the assertion compares against.
            if (Directory.Exists(TempFolder))
            {
                Directory.Delete(TempFolder, true);
            }
            Directory.CreateDirectory(TempFolder);
            File.WriteAllText(Path.Combine(TempFolder, "u0100p1.dds"), "");
            File.WriteAllText(Path.Combine(TempFolder, "u0100p1_back.dds"), "");
            File.WriteAllText(Path.Combine(TempFolder, "u0100p1.ftex"), "");

            Helpers.DeleteTempDdsFiles();

            Assert.Equal(new[] { "u0100p1.ftex" }, Directory.GetFiles(TempFolder).Select(Path.GetFileName));
        }
    }
}
