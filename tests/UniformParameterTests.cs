/*
 * Tests how UniformParameter loads and rebuilds a compressed container file, working in a fresh
 * folder under the system temp path that Dispose deletes afterwards. Container lays out the entry
 * table, names and contents, and Compressed wraps that body in deflate behind an 8-byte magic, the
 * compressed length and the uncompressed length. Inflate undoes the deflate so that the rebuilt
 * header's length fields can be checked. LoadUniformParameterFile runs before Rebuild_Uniparam,
 * and the rebuild is expected to keep the loaded entries, replace entries whose files sit in the
 * numbered subfolder beside the bin, and add the files there that are new.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using Xunit;

namespace Kit_Studio_2021.Tests
{
    public class UniformParameterTests : IDisposable
    {
        /// <summary>
        /// The Guid suffix gives each test instance its own folder, so the tests never see each
        /// other's files.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "uniparam-" + Guid.NewGuid().ToString("N"));
        private readonly string binPath;

        public UniformParameterTests()
        {
            Directory.CreateDirectory(root);
            binPath = Path.Combine(root, "UniformParameter.bin");
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [Fact]
        public void RebuildKeepsStockEntriesAndTakesTheKitConfigFiles()
        {
            // The stock entry is 96 bytes and the kit config files are 120 bytes. Distinct seeds
            // make each content distinguishable in the final comparison.
            byte[] stock = Fill(96, 1), kit = Fill(120, 2), changed = Fill(120, 3), added = Fill(120, 4);
            File.WriteAllBytes(binPath, Compressed(Container(("0_DEF_1st.bin", stock), ("100_DEF_1st_realUni.bin", kit))));
            UniformParameter.LoadUniformParameterFile(binPath);
            // The kit entries carry the 100 prefix, so this folder holds their replacements. The
            // 1st file there should replace the loaded entry, and the 2nd file should be added.
            Directory.CreateDirectory(Path.Combine(root, "100"));
            File.WriteAllBytes(Path.Combine(root, "100", "100_DEF_1st_realUni.bin"), changed);
            File.WriteAllBytes(Path.Combine(root, "100", "100_DEF_2nd_realUni.bin"), added);

            UniformParameter.Rebuild_Uniparam(binPath);

            byte[] file = File.ReadAllBytes(binPath);
            // The rebuilt header must be the same 8 magic bytes, followed by the compressed length
            // (file length minus the 16 header bytes) at offset 8 and the inflated length at
            // offset 12.
            Assert.Equal(new byte[] { 0x00, 0x10, 0x81, 0x57, 0x45, 0x53, 0x59, 0x53 }, file.Take(8));
            Assert.Equal(file.Length - 16, BitConverter.ToInt32(file, 8));
            Assert.Equal(Inflate(file).Length, BitConverter.ToInt32(file, 12));
            UniformParameter.LoadUniformParameterFile(binPath);
            // The stock and replaced entries keep their places, and the added entry comes last.
            Assert.Equal(new[] { "0_DEF_1st.bin", "100_DEF_1st_realUni.bin", "100_DEF_2nd_realUni.bin" }, UniformParameter.Entries.Keys);
            Assert.Equal(new[] { stock, changed, added }, UniformParameter.Entries.Values);
        }

        [Fact]
        public void LoadThrowsOnAMissingFileOrATruncatedContainer()
        {
            Assert.Throws<FileNotFoundException>(() => UniformParameter.LoadUniformParameterFile(binPath));

            byte[] body = Container(("0_DEF_1st.bin", Fill(96, 1)));
            // The body is 20 bytes of count, offset and table, a 14-byte name padded to 48, and 96
            // bytes of content ending at 144. Cutting 16 bytes leaves only 80 of the content's 96
            // bytes.
            File.WriteAllBytes(binPath, Compressed(body.Take(body.Length - 16).ToArray()));
            // ThrowsAny is used because the exact exception type for a truncated container is not
            // pinned down.
            Assert.ThrowsAny<Exception>(() => UniformParameter.LoadUniformParameterFile(binPath));
        }

        private static byte[] Fill(int length, int seed)
        {
            // Byte values count up from the seed and wrap at 256, so Fill(3, 1) gives 1, 2, 3.
            return Enumerable.Range(seed, length).Select(i => (byte)i).ToArray();
        }

        // The FORMATS.md layout: count, table offset 8, table, names, contents on 16-byte boundaries.
        private static byte[] Container(params (string Name, byte[] Content)[] entries)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(entries.Length);
            bw.Write(8);
            // The position skips 12 bytes per entry for the table, which is written last once the
            // name and content offsets are known.
            ms.Position = 8 + 12 * entries.Length;
            int[] nameAt = new int[entries.Length], contentAt = new int[entries.Length];
            for (int i = 0; i < entries.Length; i++)
            {
                nameAt[i] = (int)ms.Position;
                bw.Write(Encoding.UTF8.GetBytes(entries[i].Name + "\0"));
            }
            for (int i = 0; i < entries.Length; i++)
            {
                // (p + 15) & ~15 rounds up to a multiple of 16, so a name area ending at 34 puts
                // the content at 48.
                ms.Position = (ms.Position + 15) & ~15;
                contentAt[i] = (int)ms.Position;
                bw.Write(entries[i].Content);
            }
            // The end is padded to a 16-byte boundary as well, because the last content may stop
            // short of one.
            ms.SetLength((ms.Length + 15) & ~15);
            ms.Position = 8;
            for (int i = 0; i < entries.Length; i++)
            {
                // Each table row holds three 4-byte values: content offset, content length and
                // name offset.
                bw.Write(contentAt[i]);
                bw.Write(entries[i].Content.Length);
                bw.Write(nameAt[i]);
            }
            return ms.ToArray();
        }

        private static byte[] Compressed(byte[] body)
        {
            MemoryStream ms = new MemoryStream();
            // IsStreamOwner = false keeps ms open when the deflater is disposed, and that disposal
            // writes the final compressed data before ToArray reads it.
            using (DeflaterOutputStream zs = new DeflaterOutputStream(ms) { IsStreamOwner = false })
            {
                zs.Write(body, 0, body.Length);
            }
            byte[] z = ms.ToArray();
            return new byte[] { 0x00, 0x10, 0x81, 0x57, 0x45, 0x53, 0x59, 0x53 }
                .Concat(BitConverter.GetBytes(z.Length)).Concat(BitConverter.GetBytes(body.Length)).Concat(z).ToArray();
        }

        private static byte[] Inflate(byte[] file)
        {
            MemoryStream body = new MemoryStream();
            // Inflation starts past the 16-byte header so that only the deflate data is read.
            using (InflaterInputStream zs = new InflaterInputStream(new MemoryStream(file, 16, file.Length - 16)))
            {
                zs.CopyTo(body);
            }
            return body.ToArray();
        }
    }
}
