// Stand-in for four Windows tools the program starts from its dll folder: decrypter21.exe,
// encrypter21.exe (game file encryption), FtexTool.exe (.ftex to .dds) and texconv.exe (DDS
// conversion). The real tools come from their makers and cannot be had here. This is not a
// rebuild of them: it picks the tool by the name it was started under and copies its input to
// the output the caller reads, so the program's own code runs on unencrypted test data.
using System;
using System.Diagnostics;
using System.IO;

namespace ToolStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string name = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName).ToLowerInvariant();
            try
            {
                switch (name)
                {
                    case "decrypter21":
                        return Decrypter(args);
                    case "encrypter21":
                        return Encrypter(args);
                    case "ftextool":
                        return FtexTool(args);
                    case "texconv":
                        return Texconv(args);
                    default:
                        return Fail("Started as '" + name + "'; copy this exe as decrypter21, encrypter21, FtexTool or texconv.");
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return Fail(ex.Message);
            }
        }

        // decrypter21 "<EDIT file>" <dir>: <dir>\data.dat gets a copy of the file.
        private static int Decrypter(string[] args)
        {
            if (args.Length != 2)
            {
                return Fail("Usage: decrypter21 <input file> <output folder>");
            }
            Directory.CreateDirectory(args[1]);
            File.Copy(args[0], Path.Combine(args[1], "data.dat"), true);
            return 0;
        }

        // encrypter21 <dir> "<EDIT file>": the file gets a copy of <dir>\data.dat.
        private static int Encrypter(string[] args)
        {
            if (args.Length != 2)
            {
                return Fail("Usage: encrypter21 <input folder> <output file>");
            }
            File.Copy(Path.Combine(args[0], "data.dat"), args[1], true);
            return 0;
        }

        // FtexTool -o "<dir>" "<name>.ftex": <dir>\<name>.dds gets a copy of the .ftex.
        private static int FtexTool(string[] args)
        {
            if (args.Length != 3 || args[0] != "-o")
            {
                return Fail("Usage: FtexTool -o <output folder> <file.ftex>");
            }
            string dds = Path.Combine(args[1], Path.GetFileNameWithoutExtension(args[2]) + ".dds");
            File.Copy(args[2], dds, true);
            return 0;
        }

        // texconv -y -f DXT5 -o "<dir>" "<file>.dds": the .dds is left as it is.
        private static int Texconv(string[] args)
        {
            if (args.Length != 6 || args[0] != "-y" || args[1] != "-f" || args[3] != "-o")
            {
                return Fail("Usage: texconv -y -f <format> -o <output folder> <file.dds>");
            }
            if (!File.Exists(args[5]))
            {
                return Fail("File not found: " + args[5]);
            }
            return 0;
        }

        private static int Fail(string message)
        {
            Console.Error.WriteLine(message);
            return 1;
        }
    }
}
