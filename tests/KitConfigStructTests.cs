/*
 * Exercises KitConfigStruct's round trips between its byte form and its key=value text, and the
 * errors it raises on bad input. Sample builds a fixed 120-byte block and SampleKit reads it, then
 * sets the two UniColor colours that the expected text also holds. The tests convert this kit to
 * text and back, change single keys through hand-edited text, and check that short data, oversized
 * names and malformed lines are rejected.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using Xunit;

namespace Kit_Studio_2021.Tests
{
    public class KitConfigStructTests
    {
        // Every named field of Sample() is non-zero, as are the bits that no field names; the
        // values follow from FORMATS.md's offsets.
        private const string SampleText = "ShortSleevesModel=181 ShirtModel=59 LongSleevesType=193 ShortsModel=71 Collar=45 WinterCollar=179 " +
            "ShirtColor1=#CD53D9 ShirtColor2=#5FE56B ShortsColor=#F177FD SocksColor=#83098F UndershirtColor=#159B21 " +
            "ShortsNumberY=9 ShortsNumberX=12 ShortsNumberSize=15 ShortsNumberSide=1 BackNumberY=5 BackNumberSize=26 BackNumberSpacing=2 " +
            "ChestNumberY=7 ChestNumberX=10 ChestNumberSize=23 TightKit=1 BackNumberType=1 NameY=43 NameSize=17 NameShape=3 " +
            "Name=1 LeftShortX=20 LeftShortY=29 RightShortX=29 RightShortY=21 LeftLongX=27 LeftLongY=30 RightLongX=3 RightLongY=24 " +
            "ShirtPattern=4 NameStretch=3 KitFile=u0100p1 BackNumbersFile=u0100p1_back ChestNumbersFile=u0100p1_chest " +
            "LegNumbersFile=u0100p1_leg NameFontFile=u0100p1_name UniColor_Color1=#123456 UniColor_Color2=#ABCDEF";

        private static byte[] Sample()
        {
            // Wrapped to a byte, i * 134 + 181 gives 181 at index 0, 59 at index 1 (315 - 256) and
            // 193 at index 2 (449 - 256), the first three values in SampleText.
            byte[] data = Enumerable.Range(0, 120).Select(i => (byte)(i * 134 + 181)).ToArray();
            string[] names = { "u0100p1", "u0100p1_back", "u0100p1_chest", "u0100p1_leg", "u0100p1_name" };
            for (int i = 0; i < names.Length; i++)
            {
                // Each name slot is 16 bytes starting at 0x28, so the five slots end at 0x77, the
                // last of the 120 bytes. Clearing a slot first zero-pads the shorter ASCII name.
                Array.Clear(data, 0x28 + 16 * i, 16);
                Encoding.ASCII.GetBytes(names[i]).CopyTo(data, 0x28 + 16 * i);
            }
            return data;
        }

        private static KitConfigStruct SampleKit()
        {
            KitConfigStruct kit = new KitConfigStruct();
            kit.ReadBytes(Sample());
            kit.UniColor_Color1 = Color.FromArgb(0x12, 0x34, 0x56);
            kit.UniColor_Color2 = Color.FromArgb(0xAB, 0xCD, 0xEF);
            return kit;
        }

        [Fact]
        public void KitConfigSurvivesBytesToTextToBytes()
        {
            KitConfigStruct kit = SampleKit();
            // ToTxt is expected to write one key=value line per field, so splitting on line breaks
            // and dropping empty entries must give SampleText's space-separated list in the same
            // order.
            Assert.Equal(SampleText.Split(' '), kit.ToTxt().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));

            // Reading a blank config's text sets every field, and the sample's text sets them back.
            string blank = new KitConfigStruct().ToTxt();
            kit.ReadTxt(blank);
            Assert.Equal(blank, kit.ToTxt());
            // Spaces become newlines so that the sample is read as one key per line. Its bytes
            // must then equal Sample() again.
            kit.ReadTxt(SampleText.Replace(' ', '\n'));
            Assert.Equal(Sample(), kit.ToBytes());
        }

        [Fact]
        public void ConfigTxtChangesOnlyTheKeysItHolds()
        {
            KitConfigStruct kit = SampleKit();
            // Only the three keys named in the edited text should change, and the rest of the
            // expected text is the untouched sample.
            string expected = kit.ToTxt().Replace("NameShape=3", "NameShape=1").Replace("KitFile=u0100p1", "KitFile=u0100p2")
                .Replace("ShirtColor1=#CD53D9", "ShirtColor1=#0A0B0C");

            // The text mixes a comment line, a blank line, spaces around the key and value, and a
            // trailing ; comment, all of which must be accepted.
            kit.ReadTxt("; edited by hand\r\n\r\n  NameShape = 1  ; light curve\r\nKitFile=u0100p2\r\nShirtColor1=#0A0B0C\r\n");

            Assert.Equal(expected, kit.ToTxt());
        }

        [Theory]
        [InlineData("NameY")]
        [InlineData("Bogus=1")]
        [InlineData("NameY=x")]
        [InlineData("ShirtColor1=#12345")]
        public void ConfigTxtRejectsABadLineNamingIt(string line)
        {
            FormatException e = Assert.Throws<FormatException>(() => new KitConfigStruct().ReadTxt("Collar=1\n" + line));
            Assert.Contains("line 2", e.Message);
        }

        [Fact]
        public void KitConfigRejectsDataThatDoesNotFitItsBytes()
        {
            // 119 bytes is one short of the 120 that Sample() produces.
            Assert.Throws<ArgumentException>(() => new KitConfigStruct().ReadBytes(new byte[119]));

            KitConfigStruct kit = new KitConfigStruct();
            // This name is exactly 16 characters, filling a whole 16-byte slot, and ToBytes must
            // refuse it.
            kit.KitFile = "u0100p1_1234567X";
            Assert.Throws<ArgumentException>(() => kit.ToBytes());
        }
    }
}
