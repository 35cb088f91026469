/*
 * Converts a glyph list into a C header and source file holding an ILI9341_t3 font. Export first
 * finds up to two code ranges by cutting out the longest inner stretch of unused glyphs, then
 * measures the used glyphs to size each bit field. It bit-packs every glyph in those ranges into a
 * byte-aligned bitmap stream while recording each glyph's byte offset, then bit-packs those
 * offsets into an index stream. BuildFileContents wraps both streams and the field widths into the
 * header and the font struct, and Export writes them beside the given file name.
 */
using EmbeddedFontEditor.Infrastructure;
using EmbeddedFontEditor.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace EmbeddedFontEditor.Services.ExportFormats
{
    public static class ILI9341_t3_Exporter
    {
        private class BitTools
        {
            /// <summary>
            /// Counts bit positions up to the highest set bit, with a floor of 1: 5 needs 3 bits,
            /// and both 0 and 1 need 1.
            /// </summary>
            public static byte UnsignedBitsNeededFor(uint maxValue)
            {
                byte val = 0;
                while (maxValue > 0)
                {
                    val++;
                    maxValue >>= 1;
                }
                return Math.Max((byte)1, val);
            }
            /// <summary>
            /// Returns the two's-complement width that holds both bounds; a negative bound n needs
            /// the bits of -n-1 plus a sign bit. For -3 and 5, -3 gives 2+1 = 3 and 5 gives 3+1 =
            /// 4, so the result is 4, covering -8 to 7.
            /// </summary>
            public static byte SignedBitsNeededFor(int minValue, int maxValue)
            {
                byte posBits;
                if (maxValue < 0)
                    posBits = (byte)(UnsignedBitsNeededFor((uint)((-maxValue) - 1)) + 1);
                else
                    posBits = (byte)(UnsignedBitsNeededFor((uint)maxValue) + 1);

                byte negBits;
                if (minValue < 0)
                    negBits = (byte)(UnsignedBitsNeededFor((uint)((-minValue) - 1)) + 1);
                else
                    negBits = (byte)(UnsignedBitsNeededFor((uint)minValue) + 1);

                return Math.Max(negBits, posBits);
            }
        }

        /// <summary>
        /// Holds the field widths shared by all glyphs in one export and the vertical shift applied
        /// to every stored y offset.
        /// </summary>
        private class GlyphStats
        {
            public GlyphStats(uint maxWidth, uint maxHeight, int minXOffset, int maxXOffset, int minYOffset, int maxYOffset, uint maxDelta)
            {
                WidthBits = BitTools.UnsignedBitsNeededFor(maxWidth);
                HeightBits = BitTools.UnsignedBitsNeededFor(maxHeight);
                XOffsetBits = BitTools.SignedBitsNeededFor(minXOffset, maxXOffset);
                // CapHeight moves the y offsets so their range sits about zero, which shrinks the
                // signed field. With offsets -12 to 2, heightDiff is -5, CapHeight is 5, the
                // shifted range is -7 to 7 and 4 bits suffice. Integer division truncates toward
                // zero.
                int heightDiff = (maxYOffset + minYOffset) / 2;
                CapHeight = -heightDiff;
                int minYOff = minYOffset + CapHeight;
                int maxYOff = maxYOffset + CapHeight;
                YOffsetBits = BitTools.SignedBitsNeededFor(minYOff, maxYOff);
                DeltaBits = BitTools.UnsignedBitsNeededFor(maxDelta);
            }
            public byte WidthBits { get; }
            public byte HeightBits { get; }
            public byte XOffsetBits { get; }
            public byte YOffsetBits { get; }
            public byte DeltaBits { get; }
            public int CapHeight { get; }
        }

        /// <summary>
        /// Bounds are positions in the glyph list, inclusive at both ends; the generated source
        /// turns them into character codes through each glyph's Code.
        /// </summary>
        private class CharRange
        {
            public CharRange(byte codeFrom, byte codeTo)
            {
                IndexFrom = codeFrom;
                IndexTo = codeTo;
            }
            public byte IndexFrom { get; }
            public byte IndexTo { get; }
        }

        /// <summary>
        /// Yields every position of the first range, then of the second. Both passes in Export go
        /// through it, so bitmap order and index order match.
        /// </summary>
        private static IEnumerable<int> CombineRanges(CharRange range1, CharRange range2)
        {
            if (range1 != null)
                for (int code = range1.IndexFrom; code <= range1.IndexTo; ++code)
                    yield return code;
            if (range2 != null)
                for (int code = range2.IndexFrom; code <= range2.IndexTo; ++code)
                    yield return code;
        }

        /// <summary>
        /// Finds the longest run of unused or null entries that starts after the first used glyph
        /// and ends before a later used one, and splits the used span around it. Used 32 to 126
        /// with 40 to 49 unused gives 32..39 and 50..126. With no such gap, one range covers first
        /// to last used; with nothing used, both are null.
        /// </summary>
        private static (CharRange, CharRange) EvaluateCharRanges(IList<GlyphModel> glyphs)
        {
            int? currentRangeStart = null;
            int? currentRangeEnd = null;

            int? bestRangeStart = null;
            int? bestRangeEnd = null;

            byte? firstUsedCode = null;
            byte? lastUsedCode = null;

            for (int code = 0; code < glyphs.Count; ++code)
            {
                if ((glyphs[code] != null) && glyphs[code].Used)
                {
                    if (!firstUsedCode.HasValue) firstUsedCode = (byte) code;
                    lastUsedCode = (byte) code;
                    
                    if (currentRangeStart.HasValue)
                    {
                        // A gap is closed only when a used glyph follows it, so unused entries
                        // after the last used glyph never count.
                        currentRangeEnd = code - 1;
                        // Only a strictly longer gap replaces the best one, so among equal gaps
                        // the earliest wins.
                        if (!(bestRangeStart.HasValue && bestRangeEnd.HasValue) ||
                            ((currentRangeEnd - currentRangeStart) > (bestRangeEnd - bestRangeStart)))
                        {
                            bestRangeStart = currentRangeStart;
                            bestRangeEnd = currentRangeEnd;
                        }
                        currentRangeStart = null;
                        currentRangeEnd = null;
                    }
                }
                else
                {
                    if (!currentRangeStart.HasValue && firstUsedCode.HasValue)
                    {
                        currentRangeStart = code;
                    }
                }
            }

            if (!(firstUsedCode.HasValue && lastUsedCode.HasValue))
                return (null, null);

            if (!bestRangeStart.HasValue)
                return (new CharRange(firstUsedCode.Value, lastUsedCode.Value), null);

            var result1 = new CharRange(firstUsedCode.Value, (byte)(bestRangeStart - 1));
            var result2 = new CharRange((byte)(bestRangeEnd + 1), lastUsedCode.Value);

            return (result1, result2);
        }

        /// <summary>
        /// Collects the maxima of width, height and advance, and the extremes of x offset and of
        /// the y value Export stores before the CapHeight shift. Only used, non-null glyphs count.
        /// The first such glyph seeds every value, so the starting zeros never widen a range; with
        /// no used glyph every value stays zero.
        /// </summary>
        private static GlyphStats EvaluateGlyphStats(IList<GlyphModel> glyphs)
        {
            uint maxGlyphWidth = 0, maxGlyphHeight = 0;
            int minXOffset = 0, maxXOffset = 0;
            int minYOffset = 0, maxYOffset = 0;
            uint maxDelta = 0;
            bool firstGlyph = true;
            for (int i = 0; i < glyphs.Count; ++i)
            {
                if (glyphs[i] == null || !glyphs[i].Used) continue;
                if (firstGlyph)
                {
                    maxGlyphWidth = glyphs[i].Width;
                    maxGlyphHeight = glyphs[i].Height;
                    minXOffset = glyphs[i].OffsetX;
                    maxXOffset = glyphs[i].OffsetX;
                    minYOffset = -glyphs[i].OffsetY - (int) glyphs[i].Height;
                    maxYOffset = -glyphs[i].OffsetY - (int) glyphs[i].Height;
                    maxDelta = glyphs[i].Delta;
                    firstGlyph = false;
                }
                else
                {
                    maxGlyphWidth = Math.Max(maxGlyphWidth, glyphs[i].Width);
                    maxGlyphHeight = Math.Max(maxGlyphHeight, glyphs[i].Height);
                    minXOffset = Math.Min(minXOffset, glyphs[i].OffsetX);
                    maxXOffset = Math.Max(maxXOffset, glyphs[i].OffsetX);
                    minYOffset = Math.Min(minYOffset, -glyphs[i].OffsetY - (int) glyphs[i].Height);
                    maxYOffset = Math.Max(maxYOffset, -glyphs[i].OffsetY - (int) glyphs[i].Height);
                    maxDelta = Math.Max(maxDelta, glyphs[i].Delta);
                }
            }
            return new GlyphStats(maxGlyphWidth, maxGlyphHeight, minXOffset, maxXOffset, minYOffset, maxYOffset, maxDelta);
        }

        /// <summary>
        /// Data is indexed [x, y], so dimension 0 is the width and this compares two whole pixel
        /// rows.
        /// </summary>
        private static bool CheckSameRow(byte[,] rows, int y1, int y2)
        {
            for (int x = 0; x < rows.GetLength(0); ++x)
                if (rows[x, y1] != rows[x, y2])
                    return false;
            return true;
        }

        /// <summary>
        /// Writes bytes as 0xNN, sixteen to a line, each line indented two spaces, with commas
        /// between bytes but not after the last.
        /// </summary>
        private static void BuildByteData(StringBuilder sb, List<byte> data)
        {
            sb.Append("  ");
            int cnt = 0;
            for (int i = 0; i < data.Count; ++i)
            {
                if (cnt == 16)
                {
                    sb.AppendLine("");
                    sb.Append("  ");
                    cnt = 0;
                }
                sb.Append("0x" + data[i].ToString("X2"));
                if (i < data.Count - 1)
                    sb.Append(", ");
                ++cnt;
            }
            if (cnt < 16)
                sb.AppendLine("");
        }

        private static (StringBuilder h, StringBuilder c) BuildFileContents(string filename,
            IList<GlyphModel> glyphs, List<byte> bitmapData, List<byte> indexData,
            CharRange range1, CharRange range2, byte bitsIndex, byte bitsWidth,
            byte bitsHeight, byte bitsXOffset, byte bitsYOffset, byte bitsDelta, byte lineSpace, int capHeight)
        {
            StringBuilder cFile = new StringBuilder();
            StringBuilder hFile = new StringBuilder();

            // The guard comes from the file name with its extension changed to h and its dots
            // replaced: fonts.h becomes __fonts_h__.
            string fontname = Path.GetFileNameWithoutExtension(filename);
            string guardPreamble = Path.GetFileName(Path.ChangeExtension(filename, "h")).Replace('.', '_');
            string guard = ("__" + guardPreamble + "__");

            hFile.AppendLine("#ifndef " + guard);
            hFile.AppendLine("#define " + guard);
            hFile.AppendLine("");
            hFile.AppendLine("#include <ILI9341_t3.h>");
            hFile.AppendLine("");
            hFile.AppendLine("#ifdef __cplusplus");
            hFile.AppendLine("extern \"C\" {");
            hFile.AppendLine("#endif");
            hFile.AppendLine("");
            hFile.AppendLine("extern const ILI9341_t3_font_t " + fontname + ";");
            hFile.AppendLine("");
            hFile.AppendLine("#ifdef __cplusplus");
            hFile.AppendLine("} // extern \"C\"");
            hFile.AppendLine("#endif");
            hFile.AppendLine("");
            hFile.AppendLine("#endif");

            cFile.AppendLine("#include \"" + Path.ChangeExtension(Path.GetFileName(filename), "h") + "\"");
            cFile.AppendLine("");
            cFile.AppendLine("static const unsigned char " + fontname + "_data[] = {");
            BuildByteData(cFile, bitmapData);
            cFile.AppendLine("};");
            cFile.AppendLine(string.Format("/* Size: {0} bytes */", bitmapData.Count));
            cFile.AppendLine("");
            cFile.AppendLine("static const unsigned char " + fontname + "_index[] = {");
            BuildByteData(cFile, indexData);
            cFile.AppendLine("};");
            cFile.AppendLine(string.Format("/* Size: {0} bytes */", indexData.Count));
            cFile.AppendLine("");
            // The struct is filled positionally, so these lines must stay in the field order of
            // ILI9341_t3_font_t.
            cFile.AppendLine("const ILI9341_t3_font_t " + fontname + " = {");
            cFile.AppendLine("    " + fontname + "_index,");
            cFile.AppendLine("    0,");
            cFile.AppendLine("    " + fontname + "_data,");
            cFile.AppendLine("    1,");
            cFile.AppendLine("    0,");

            // A present range is written as the Code values of its first and last glyph, a missing
            // one as two zeros.
            Action<CharRange> addRange = (range) => {
                if (range != null)
                {
                    cFile.AppendLine(String.Format("    {0},", glyphs[range.IndexFrom].Code));
                    cFile.AppendLine(String.Format("    {0},", glyphs[range.IndexTo].Code));
                }
                else
                {
                    cFile.AppendLine("    0,");
                    cFile.AppendLine("    0,");
                }
            };

            addRange(range1);
            addRange(range2);

            cFile.AppendLine(String.Format("    {0},", bitsIndex));
            cFile.AppendLine(String.Format("    {0},", bitsWidth));
            cFile.AppendLine(String.Format("    {0},", bitsHeight));
            cFile.AppendLine(String.Format("    {0},", bitsXOffset));
            cFile.AppendLine(String.Format("    {0},", bitsYOffset));
            cFile.AppendLine(String.Format("    {0},", bitsDelta));
            cFile.AppendLine(String.Format("    {0},", lineSpace));
            cFile.AppendLine(String.Format("    {0}", capHeight));
            cFile.AppendLine("};");

            return (hFile, cFile);
        }

        /// <summary>
        /// Returns false without writing anything when no glyph is used; otherwise writes both
        /// files and returns true.
        /// </summary>
        public static bool Export(IList<GlyphModel> glyphs, string fileName)
        {
            // find big ranges of ASCII codepoints
            (CharRange range1, CharRange range2) = EvaluateCharRanges(glyphs);
            if ((range1 == null) && (range2 == null)) return false;

            // Holds one entry per list position. Positions outside the ranges stay 0 but still
            // take part in the maximum that sizes index entries.
            uint[] indices = new uint[glyphs.Count];
            for (int i = 0; i < indices.Length; ++i)
            {
                indices[i] = 0;
            }

            GlyphStats stats = EvaluateGlyphStats(glyphs);

            BitBuffer buffer = new BitBuffer();
            foreach (int code in CombineRanges(range1, range2))
            {
                // Each glyph must begin on a byte boundary because its index entry stores a byte
                // offset, not a bit offset.
                if ((buffer.CurrentBit % 8) != 0)
                    throw new InvalidOperationException("Data buffer is not padded to byte boundary!");

                indices[code] = buffer.CurrentBit / 8;

                // The per-glyph header is a 3-bit field written as zero, then width, height, x
                // offset, shifted y offset and advance, each at its shared width from stats.
                buffer.PushUnsignedInt(0, 3);
                buffer.PushUnsignedInt(glyphs[code].Width, stats.WidthBits);
                buffer.PushUnsignedInt(glyphs[code].Height, stats.HeightBits);
                buffer.PushSignedInt(glyphs[code].OffsetX, stats.XOffsetBits);
                buffer.PushSignedInt((-glyphs[code].OffsetY - (int) glyphs[code].Height) + stats.CapHeight, stats.YOffsetBits);

                buffer.PushUnsignedInt(glyphs[code].Delta, stats.DeltaBits);
                // Rows are run-length coded. A lone row is a 0 bit plus its pixels; 2 to 9
                // identical consecutive rows are a 1 bit, the count minus 2 in 3 bits, and the
                // pixels once. Four equal rows write 1, then 010, then one row.
                for (int y = 0; y < glyphs[code].Data.GetLength(1); ++y)
                {
                    // find range length
                    int currentRangeY = y;
                    // The run stops at nine rows, which keeps length minus 2 within 3 bits. It
                    // never takes in the glyph's last row, since currentRangeY+1 must stay below
                    // height-1.
                    while ((currentRangeY < glyphs[code].Data.GetLength(1) - 2) &&
                        CheckSameRow(glyphs[code].Data, y, currentRangeY + 1) &&
                        ((currentRangeY - y + 1) < 9))
                    {
                        ++currentRangeY;
                    }

                    if (currentRangeY == y)
                    {
                        buffer.PushBit(0);
                        for (int x = 0; x < glyphs[code].Data.GetLength(0); ++x)
                        {
                            buffer.PushBit(glyphs[code].Data[x, y]);
                        }
                    }
                    else
                    {
                        int length = currentRangeY - y + 1;
                        buffer.PushBit(1);
                        buffer.PushUnsignedInt((uint) (length - 2u), 3);
                        for (int x = 0; x < glyphs[code].Data.GetLength(0); ++x)
                        {
                            buffer.PushBit(glyphs[code].Data[x, y]);
                        }
                        // Jumping to the run's last row lets the loop increment continue after the
                        // run.
                        y = currentRangeY;
                    }
                }
                // Pads so the next glyph starts on a byte boundary.
                buffer.PadToByte();
            }

            // Pack resets the buffer, so the same instance builds the index stream next.
            List<byte> bitmapData = buffer.Pack();
            uint maxIndex = 0;
            for (int i = 0; i < indices.Length; ++i) maxIndex = Math.Max(maxIndex, indices[i]);

            // Index entries are packed back to back at this width, not byte-aligned: a largest
            // offset of 300 gives 9-bit entries.
            byte indexBits = BitTools.UnsignedBitsNeededFor(maxIndex);
            // Build indices data
            foreach (int code in CombineRanges(range1, range2))
            {
                buffer.PushUnsignedInt(indices[code], indexBits);
            }
            List<byte> indexData = buffer.Pack();

            var files = BuildFileContents(fileName, glyphs, bitmapData, indexData, range1, range2, indexBits, stats.WidthBits, stats.HeightBits, stats.XOffsetBits, stats.YOffsetBits, stats.DeltaBits, 0, stats.CapHeight);

            // Both outputs replace the extension of fileName, so they land beside it as .h and
            // .cpp.
            File.WriteAllText(Path.ChangeExtension(fileName, "h"), files.h.ToString());
            File.WriteAllText(Path.ChangeExtension(fileName, "cpp"), files.c.ToString());

            return true;
        }
    }
}
