using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace Kit_Studio_2021
{
    /// <summary>
    /// UniformParameter.bin: a container of named entries (kit configs and stock entries).
    /// </summary>
    public static class UniformParameter
    {
        // Entries are only added or replaced, never removed, so the dictionary keeps the file's order.
        public static Dictionary<string, byte[]> Entries = new Dictionary<string, byte[]>();

        public static void LoadUniformParameterFile(string fName)
        {
            byte[] body = ReadBody(fName);
            int count = BitConverter.ToInt32(body, 0);
            int table = BitConverter.ToInt32(body, 4);
            if (count < 0 || table < 0 || table + 12L * count > body.Length)
            {
                throw new InvalidDataException("The entry table of " + fName + " runs past its end.");
            }

            Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();
            for (int i = 0; i < count; i++)
            {
                int pos = table + 12 * i;
                int offset = BitConverter.ToInt32(body, pos);
                int length = BitConverter.ToInt32(body, pos + 4);
                int nameOffset = BitConverter.ToInt32(body, pos + 8);
                // Names and contents past the end make IndexOf and Copy throw.
                int nameEnd = Array.IndexOf(body, (byte)0, nameOffset);
                if (nameEnd < 0)
                {
                    throw new InvalidDataException("An entry name of " + fName + " runs past its end.");
                }
                byte[] content = new byte[length];
                Array.Copy(body, offset, content, 0, length);
                entries[Encoding.UTF8.GetString(body, nameOffset, nameEnd - nameOffset)] = content;
            }
            Entries = entries;
        }

        /// <summary>
        /// Takes every kit config file of the folders beside fileName over the loaded entries and
        /// writes the container back to fileName.
        /// </summary>
        public static void Rebuild_Uniparam(string fileName)
        {
            foreach (string folder in Directory.GetDirectories(Path.GetDirectoryName(fileName)))
            {
                foreach (string file in Directory.GetFiles(folder, "*_realUni.bin"))
                {
                    Entries[Path.GetFileName(file)] = File.ReadAllBytes(file);
                }
            }

            List<byte[]> names = Entries.Keys.Select(name => Encoding.UTF8.GetBytes(name + "\0")).ToList();
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                bw.Write(Entries.Count);
                bw.Write(8);
                int nameOffset = 8 + 12 * Entries.Count;
                int offset = Pad16(nameOffset + names.Sum(name => name.Length));
                int i = 0;
                foreach (byte[] content in Entries.Values)
                {
                    bw.Write(offset);
                    bw.Write(content.Length);
                    bw.Write(nameOffset);
                    offset += Pad16(content.Length);
                    nameOffset += names[i++].Length;
                }
                foreach (byte[] name in names)
                {
                    bw.Write(name);
                }
                // Each content starts on a 16-byte boundary and is padded to one.
                bw.Write(new byte[Pad16((int)ms.Length) - (int)ms.Length]);
                foreach (byte[] content in Entries.Values)
                {
                    bw.Write(content);
                    bw.Write(new byte[Pad16(content.Length) - content.Length]);
                }
                WriteCompressed(fileName, ms.ToArray());
            }
        }

        private static int Pad16(int length)
        {
            return (length + 15) & ~15;
        }

        /// <summary>
        /// Returns the zlib body of a file with the 16-byte WESYS header, or else the whole file
        /// (the same test as MainWindow.isInflated).
        /// </summary>
        private static byte[] ReadBody(string fName)
        {
            byte[] file = File.ReadAllBytes(fName);
            if (file.Length < 16 || BitConverter.ToInt32(file, 8) != file.Length - 16 ||
                Encoding.ASCII.GetString(file, 3, 5) != "WESYS")
            {
                return file;
            }
            using (InflaterInputStream zs = new InflaterInputStream(new MemoryStream(file, 16, file.Length - 16)))
            using (MemoryStream body = new MemoryStream())
            {
                zs.CopyTo(body);
                return body.ToArray();
            }
        }

        /// <summary>
        /// Writes the header that MainWindow.WriteCompressedFile writes (signature, compressed
        /// size at 8, uncompressed size at 12) and the body deflated at best compression.
        /// </summary>
        private static void WriteCompressed(string fName, byte[] body)
        {
            byte[] compressed;
            using (MemoryStream ms = new MemoryStream())
            {
                using (DeflaterOutputStream zs = new DeflaterOutputStream(ms, new Deflater(Deflater.BEST_COMPRESSION)))
                {
                    zs.Write(body, 0, body.Length);
                }
                compressed = ms.ToArray();
            }

            byte[] header = { 0x00, 0x10, 0x81, 0x57, 0x45, 0x53, 0x59, 0x53,
                              0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            BitConverter.GetBytes(compressed.Length).CopyTo(header, 8);
            BitConverter.GetBytes(body.Length).CopyTo(header, 12);
            using (FileStream fs = new FileStream(fName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                fs.Write(header, 0, header.Length);
                fs.Write(compressed, 0, compressed.Length);
            }
        }
    }
}
