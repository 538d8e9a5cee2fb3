/*
 * Converts one kit configuration between its 120-byte binary form and a Key=Value text form,
 * through a set of public properties. ReadBytes decodes the bytes into the properties and keeps a
 * copy as the template that ToBytes clones and overwrites, so bytes that no property covers come
 * back unchanged. ReadTxt sets only the properties its lines name, so it is meant to follow
 * ReadBytes or the constructor and leaves every other property as loaded. ToTxt writes every
 * property in a form that ReadTxt reads back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace Kit_Studio_2021
{
    /// <summary>
    /// A 120-byte kit config (*_realUni.bin) and its config.txt form. The layout is in
    /// FORMATS.md; bits that no field names keep the value that was read.
    /// </summary>
    public class KitConfigStruct
    {
        /// <summary>
        /// The last 120 bytes read. ToBytes copies it and never changes it, and only ReadBytes
        /// replaces it.
        /// </summary>
        private byte[] bytes;

        public byte ShortSleevesModel { get; set; }
        public byte ShirtModel { get; set; }
        public byte LongSleevesType { get; set; }
        public byte ShortsModel { get; set; }
        public byte Collar { get; set; }
        public byte WinterCollar { get; set; }
        public Color ShirtColor1 { get; set; }
        public Color ShirtColor2 { get; set; }
        public Color ShortsColor { get; set; }
        public Color SocksColor { get; set; }
        public Color UndershirtColor { get; set; }
        public byte ShortsNumberY { get; set; }
        public byte ShortsNumberX { get; set; }
        public byte ShortsNumberSize { get; set; }
        public byte ShortsNumberSide { get; set; }
        public byte BackNumberY { get; set; }
        public byte BackNumberSize { get; set; }
        public byte BackNumberSpacing { get; set; }
        public byte ChestNumberY { get; set; }
        public byte ChestNumberX { get; set; }
        public byte ChestNumberSize { get; set; }
        public byte TightKit { get; set; }
        public byte BackNumberType { get; set; }
        public byte NameY { get; set; }
        public byte NameSize { get; set; }
        public byte NameShape { get; set; }
        public byte Name { get; set; }
        public byte LeftShortX { get; set; }
        public byte LeftShortY { get; set; }
        public byte RightShortX { get; set; }
        public byte RightShortY { get; set; }
        public byte LeftLongX { get; set; }
        public byte LeftLongY { get; set; }
        public byte RightLongX { get; set; }
        public byte RightLongY { get; set; }
        public byte ShirtPattern { get; set; }
        public byte NameStretch { get; set; }
        public string KitFile { get; set; }
        public string BackNumbersFile { get; set; }
        public string ChestNumbersFile { get; set; }
        public string LegNumbersFile { get; set; }
        public string NameFontFile { get; set; }
        // Only in config.txt (the kit's two UniColor.bin colours), not in the .bin.
        public Color UniColor_Color1 { get; set; }
        public Color UniColor_Color2 { get; set; }

        /// <summary>
        /// Starts from 120 zero bytes, so every number is 0, the five kit colours are black and
        /// every name is empty, and ToBytes works before any data is read.
        /// </summary>
        public KitConfigStruct()
        {
            ReadBytes(new byte[120]);
        }

        public void ReadBytes(byte[] data)
        {
            // Longer input is accepted and cut to its first 120 bytes. Shorter input throws before
            // any property changes.
            if (data.Length < 120)
            {
                throw new ArgumentException("A kit config is 120 bytes, got " + data.Length + ".", "data");
            }
            // A new array, so later changes to the caller's array do not reach the template.
            bytes = data.Take(120).ToArray();

            ShortSleevesModel = bytes[0x00];
            ShirtModel = bytes[0x01];
            LongSleevesType = bytes[0x02];
            ShortsModel = bytes[0x03];
            Collar = bytes[0x14];
            WinterCollar = bytes[0x15];
            // Each colour is three bytes, R, G and B, and the alpha comes back as 255.
            ShirtColor1 = GetColor(0x04);
            ShirtColor2 = GetColor(0x07);
            ShortsColor = GetColor(0x0A);
            SocksColor = GetColor(0x0D);
            UndershirtColor = GetColor(0x10);
            // Bit fields: (word offset, lowest bit, width). A field that runs over a word's end
            // (ChestNumberY, RightLongX) goes on into the next word's low bits.
            ShortsNumberY = GetBits(0x16, 0, 4);
            // Bits 4 and 5 of the word at 0x16 belong to no field and keep their read value.
            ShortsNumberX = GetBits(0x16, 6, 4);
            ShortsNumberSize = GetBits(0x16, 10, 5);
            ShortsNumberSide = GetBits(0x16, 15, 1);
            BackNumberY = GetBits(0x18, 0, 5);
            BackNumberSize = GetBits(0x18, 5, 5);
            BackNumberSpacing = GetBits(0x18, 10, 4);
            // Bits 14 to 18 of the word at 0x18. With bytes 0x18 to 0x1B holding 00 C0 02 00, the
            // word is 0x0002C000; shifting right by 14 gives 0xB, and the 5-bit mask leaves 11.
            ChestNumberY = GetBits(0x18, 14, 5);
            ChestNumberX = GetBits(0x1A, 3, 5);
            ChestNumberSize = GetBits(0x1A, 8, 5);
            TightKit = GetBits(0x1A, 15, 1);
            BackNumberType = GetBits(0x1C, 2, 1);
            NameY = GetBits(0x1C, 3, 6);
            NameSize = GetBits(0x1C, 9, 5);
            NameShape = GetBits(0x1C, 14, 2);
            Name = GetBits(0x1E, 0, 1);
            LeftShortX = GetBits(0x1E, 1, 5);
            LeftShortY = GetBits(0x1E, 6, 5);
            RightShortX = GetBits(0x1E, 11, 5);
            RightShortY = GetBits(0x20, 0, 5);
            LeftLongX = GetBits(0x20, 5, 5);
            LeftLongY = GetBits(0x20, 10, 5);
            // Bits 15 to 19 of the word at 0x20 reach the low four bits of byte 0x22, which is why
            // RightLongY starts at bit 4 of the word at 0x22.
            RightLongX = GetBits(0x20, 15, 5);
            RightLongY = GetBits(0x22, 4, 5);
            ShirtPattern = GetBits(0x24, 5, 3);
            NameStretch = GetBits(0x24, 8, 2);
            // Each texture name is a 16-byte field, at 0x28, 0x38, 0x48, 0x58 and 0x68; the last
            // one ends at byte 119.
            KitFile = GetName(0x28);
            BackNumbersFile = GetName(0x38);
            ChestNumbersFile = GetName(0x48);
            LegNumbersFile = GetName(0x58);
            NameFontFile = GetName(0x68);
        }

        public byte[] ToBytes()
        {
            // Cloning keeps the unnamed bytes and bits from the last read. The fields below are
            // then written over their own bits only.
            byte[] data = (byte[])bytes.Clone();

            data[0x00] = ShortSleevesModel;
            data[0x01] = ShirtModel;
            data[0x02] = LongSleevesType;
            data[0x03] = ShortsModel;
            data[0x14] = Collar;
            data[0x15] = WinterCollar;
            SetColor(data, 0x04, ShirtColor1);
            SetColor(data, 0x07, ShirtColor2);
            SetColor(data, 0x0A, ShortsColor);
            SetColor(data, 0x0D, SocksColor);
            SetColor(data, 0x10, UndershirtColor);
            // SetBits reads each word back from data before changing it, puts back every bit
            // outside its mask unchanged, and no two fields' bit ranges overlap, so the order of
            // these calls does not matter even where words share bytes. A value wider than its
            // field is cut to its low bits; for example, ShortsNumberY 20 (binary 10100) stored in
            // 4 bits becomes 4.
            SetBits(data, 0x16, 0, 4, ShortsNumberY);
            SetBits(data, 0x16, 6, 4, ShortsNumberX);
            SetBits(data, 0x16, 10, 5, ShortsNumberSize);
            SetBits(data, 0x16, 15, 1, ShortsNumberSide);
            SetBits(data, 0x18, 0, 5, BackNumberY);
            SetBits(data, 0x18, 5, 5, BackNumberSize);
            SetBits(data, 0x18, 10, 4, BackNumberSpacing);
            SetBits(data, 0x18, 14, 5, ChestNumberY);
            SetBits(data, 0x1A, 3, 5, ChestNumberX);
            SetBits(data, 0x1A, 8, 5, ChestNumberSize);
            SetBits(data, 0x1A, 15, 1, TightKit);
            SetBits(data, 0x1C, 2, 1, BackNumberType);
            SetBits(data, 0x1C, 3, 6, NameY);
            SetBits(data, 0x1C, 9, 5, NameSize);
            SetBits(data, 0x1C, 14, 2, NameShape);
            SetBits(data, 0x1E, 0, 1, Name);
            SetBits(data, 0x1E, 1, 5, LeftShortX);
            SetBits(data, 0x1E, 6, 5, LeftShortY);
            SetBits(data, 0x1E, 11, 5, RightShortX);
            SetBits(data, 0x20, 0, 5, RightShortY);
            SetBits(data, 0x20, 5, 5, LeftLongX);
            SetBits(data, 0x20, 10, 5, LeftLongY);
            SetBits(data, 0x20, 15, 5, RightLongX);
            SetBits(data, 0x22, 4, 5, RightLongY);
            SetBits(data, 0x24, 5, 3, ShirtPattern);
            SetBits(data, 0x24, 8, 2, NameStretch);
            // SetName throws ArgumentException for a name over 15 UTF-8 bytes. The half-written
            // copy is then dropped, and the template and properties stay as they were.
            SetName(data, 0x28, KitFile);
            SetName(data, 0x38, BackNumbersFile);
            SetName(data, 0x48, ChestNumbersFile);
            SetName(data, 0x58, LegNumbersFile);
            SetName(data, 0x68, NameFontFile);
            return data;
        }

        public void ReadTxt(string text)
        {
            // Maps each text key to the parsing and assignment of its property. Keys are
            // case-sensitive because the dictionary uses the default comparer, and they match the
            // names ToTxt writes.
            Dictionary<string, Action<string>> setters = new Dictionary<string, Action<string>>
            {
                { "ShortSleevesModel", v => ShortSleevesModel = byte.Parse(v) },
                { "ShirtModel", v => ShirtModel = byte.Parse(v) },
                { "LongSleevesType", v => LongSleevesType = byte.Parse(v) },
                { "ShortsModel", v => ShortsModel = byte.Parse(v) },
                { "Collar", v => Collar = byte.Parse(v) },
                { "WinterCollar", v => WinterCollar = byte.Parse(v) },
                { "ShirtColor1", v => ShirtColor1 = ParseColor(v) },
                { "ShirtColor2", v => ShirtColor2 = ParseColor(v) },
                { "ShortsColor", v => ShortsColor = ParseColor(v) },
                { "SocksColor", v => SocksColor = ParseColor(v) },
                { "UndershirtColor", v => UndershirtColor = ParseColor(v) },
                { "ShortsNumberY", v => ShortsNumberY = byte.Parse(v) },
                { "ShortsNumberX", v => ShortsNumberX = byte.Parse(v) },
                { "ShortsNumberSize", v => ShortsNumberSize = byte.Parse(v) },
                { "ShortsNumberSide", v => ShortsNumberSide = byte.Parse(v) },
                { "BackNumberY", v => BackNumberY = byte.Parse(v) },
                { "BackNumberSize", v => BackNumberSize = byte.Parse(v) },
                { "BackNumberSpacing", v => BackNumberSpacing = byte.Parse(v) },
                { "ChestNumberY", v => ChestNumberY = byte.Parse(v) },
                { "ChestNumberX", v => ChestNumberX = byte.Parse(v) },
                { "ChestNumberSize", v => ChestNumberSize = byte.Parse(v) },
                { "TightKit", v => TightKit = byte.Parse(v) },
                { "BackNumberType", v => BackNumberType = byte.Parse(v) },
                { "NameY", v => NameY = byte.Parse(v) },
                { "NameSize", v => NameSize = byte.Parse(v) },
                { "NameShape", v => NameShape = byte.Parse(v) },
                { "Name", v => Name = byte.Parse(v) },
                { "LeftShortX", v => LeftShortX = byte.Parse(v) },
                { "LeftShortY", v => LeftShortY = byte.Parse(v) },
                { "RightShortX", v => RightShortX = byte.Parse(v) },
                { "RightShortY", v => RightShortY = byte.Parse(v) },
                { "LeftLongX", v => LeftLongX = byte.Parse(v) },
                { "LeftLongY", v => LeftLongY = byte.Parse(v) },
                { "RightLongX", v => RightLongX = byte.Parse(v) },
                { "RightLongY", v => RightLongY = byte.Parse(v) },
                { "ShirtPattern", v => ShirtPattern = byte.Parse(v) },
                { "NameStretch", v => NameStretch = byte.Parse(v) },
                { "KitFile", v => KitFile = v },
                { "BackNumbersFile", v => BackNumbersFile = v },
                { "ChestNumbersFile", v => ChestNumbersFile = v },
                { "LegNumbersFile", v => LegNumbersFile = v },
                { "NameFontFile", v => NameFontFile = v },
                { "UniColor_Color1", v => UniColor_Color1 = ParseColor(v) },
                { "UniColor_Color2", v => UniColor_Color2 = ParseColor(v) },
            };

            // Splitting on '\n' alone handles both LF and CRLF files, because the trim below
            // removes the trailing '\r'.
            string[] lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                // Everything from the first ';' on is a comment, so a value cannot contain ';'.
                // Lines that are blank or hold only a comment are skipped.
                string line = lines[i].Split(';')[0].Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                int eq = line.IndexOf('=');
                Action<string> setter;
                // The key is the text before the first '=' and the value is everything after it,
                // so a value may itself contain '='. A line without '=' or with an unknown key
                // stops the whole read.
                if (eq < 0 || !setters.TryGetValue(line.Substring(0, eq).Trim(), out setter))
                {
                    throw new FormatException(String.Format("config.txt line {0}: no known Key=Value in \"{1}\".", i + 1, line));
                }
                try
                {
                    // For a repeated key the later line wins. Lines read before a failing one have
                    // already changed their properties.
                    setter(line.Substring(eq + 1).Trim());
                }
                catch (Exception e) when (e is FormatException || e is OverflowException)
                {
                    // byte.Parse throws OverflowException for values such as 300 or -1; both
                    // exception kinds become one FormatException naming the 1-based line. Values
                    // are not checked against the bit widths here, because ToBytes masks them.
                    throw new FormatException(String.Format("config.txt line {0}: bad value in \"{1}\".", i + 1, line), e);
                }
            }
        }

        public string ToTxt()
        {
            // Same keys as the setters in ReadTxt, so reading ToTxt's output back with ReadTxt
            // restores every property.
            string[] lines =
            {
                "ShortSleevesModel=" + ShortSleevesModel,
                "ShirtModel=" + ShirtModel,
                "LongSleevesType=" + LongSleevesType,
                "ShortsModel=" + ShortsModel,
                "Collar=" + Collar,
                "WinterCollar=" + WinterCollar,
                "ShirtColor1=" + ColorText(ShirtColor1),
                "ShirtColor2=" + ColorText(ShirtColor2),
                "ShortsColor=" + ColorText(ShortsColor),
                "SocksColor=" + ColorText(SocksColor),
                "UndershirtColor=" + ColorText(UndershirtColor),
                "ShortsNumberY=" + ShortsNumberY,
                "ShortsNumberX=" + ShortsNumberX,
                "ShortsNumberSize=" + ShortsNumberSize,
                "ShortsNumberSide=" + ShortsNumberSide,
                "BackNumberY=" + BackNumberY,
                "BackNumberSize=" + BackNumberSize,
                "BackNumberSpacing=" + BackNumberSpacing,
                "ChestNumberY=" + ChestNumberY,
                "ChestNumberX=" + ChestNumberX,
                "ChestNumberSize=" + ChestNumberSize,
                "TightKit=" + TightKit,
                "BackNumberType=" + BackNumberType,
                "NameY=" + NameY,
                "NameSize=" + NameSize,
                "NameShape=" + NameShape,
                "Name=" + Name,
                "LeftShortX=" + LeftShortX,
                "LeftShortY=" + LeftShortY,
                "RightShortX=" + RightShortX,
                "RightShortY=" + RightShortY,
                "LeftLongX=" + LeftLongX,
                "LeftLongY=" + LeftLongY,
                "RightLongX=" + RightLongX,
                "RightLongY=" + RightLongY,
                "ShirtPattern=" + ShirtPattern,
                "NameStretch=" + NameStretch,
                "KitFile=" + KitFile,
                "BackNumbersFile=" + BackNumbersFile,
                "ChestNumbersFile=" + ChestNumbersFile,
                "LegNumbersFile=" + LegNumbersFile,
                "NameFontFile=" + NameFontFile,
                "UniColor_Color1=" + ColorText(UniColor_Color1),
                "UniColor_Color2=" + ColorText(UniColor_Color2),
            };
            // Every line ends in CRLF, including the last one.
            return String.Join("\r\n", lines) + "\r\n";
        }

        /// <summary>
        /// Reads the little-endian 32-bit value at offset and returns width bits from bit shift.
        /// </summary>
        private byte GetBits(int offset, int shift, int width)
        {
            // The mask (1u << width) - 1 keeps the lowest width bits; for example, width 5 gives
            // 0x1F and width 1 gives 1.
            return (byte)((BitConverter.ToUInt32(bytes, offset) >> shift) & ((1u << width) - 1));
        }

        private static void SetBits(byte[] data, int offset, int shift, int width, byte value)
        {
            // For example, shift 14 and width 5 give mask 0x7C000, and value 11 becomes 0x2C000
            // inside it while the word's other bits stay. The four bytes go back in the same byte
            // order that BitConverter read them in.
            uint mask = ((1u << width) - 1) << shift;
            uint word = (BitConverter.ToUInt32(data, offset) & ~mask) | (((uint)value << shift) & mask);
            BitConverter.GetBytes(word).CopyTo(data, offset);
        }

        private Color GetColor(int offset)
        {
            return Color.FromArgb(bytes[offset], bytes[offset + 1], bytes[offset + 2]);
        }

        private static void SetColor(byte[] data, int offset, Color color)
        {
            // Only R, G and B are stored; the alpha is dropped.
            data[offset] = color.R;
            data[offset + 1] = color.G;
            data[offset + 2] = color.B;
        }

        private string GetName(int offset)
        {
            // Searches only the field's 16 bytes, and with no zero byte the whole 16 bytes are the
            // name. For example, "abc" followed by zeros at 0x28 gives end 0x2B and a length of 3.
            int end = Array.IndexOf(bytes, (byte)0, offset, 16);
            return Encoding.UTF8.GetString(bytes, offset, (end < 0 ? offset + 16 : end) - offset);
        }

        private static void SetName(byte[] data, int offset, string name)
        {
            byte[] text = Encoding.UTF8.GetBytes(name);
            // At most 15 bytes, so at least one zero byte ends the name and GetName stops there.
            if (text.Length > 15)
            {
                throw new ArgumentException("The texture name \"" + name + "\" is longer than 15 bytes.");
            }
            // Clearing all 16 bytes first removes the tail of a longer earlier name.
            Array.Clear(data, offset, 16);
            text.CopyTo(data, offset);
        }

        private static string ColorText(Color color)
        {
            return String.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }

        private static Color ParseColor(string text)
        {
            // Requires '#' followed by exactly six hex digits. Upper and lower case both pass,
            // while ColorText writes upper case.
            if (text.Length != 7 || text[0] != '#' || !text.Skip(1).All(Uri.IsHexDigit))
            {
                throw new FormatException("\"" + text + "\" is not a #RRGGBB colour.");
            }
            int rgb = Convert.ToInt32(text.Substring(1), 16);
            // For example, "#1A2B3C" gives 0x1A2B3C, so R is 0x1A, G is 0x2B, B is 0x3C and alpha
            // is 255.
            return Color.FromArgb(rgb >> 16, (rgb >> 8) & 0xFF, rgb & 0xFF);
        }
    }
}
