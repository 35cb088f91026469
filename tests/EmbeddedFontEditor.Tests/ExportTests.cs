/*
 * Tests of ExportService and the ILI9341_t3 exporter. Each test writes into a fresh temporary
 * folder that Dispose deletes. Font builds count glyphs coded 0 upward, each 2 by 3 with delta 3,
 * and marks a glyph used only when its code is listed, so an export sees exactly the chosen
 * glyphs. Read joins lines with "\n", so the line-ending style of the written files does not
 * affect the comparisons.
 */
using EmbeddedFontEditor.Enums;
using EmbeddedFontEditor.Models;
using EmbeddedFontEditor.Services;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace EmbeddedFontEditor.Tests
{
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;
        private readonly ExportService service = new ExportService();

        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }

        private static List<GlyphModel> Font(int count, params int[] usedCodes)
        {
            var glyphs = new List<GlyphModel>();
            for (int i = 0; i < count; ++i)
            {
                glyphs.Add(new GlyphModel { Code = (byte)i, Width = 2, Height = 3, Delta = 3, Used = Array.IndexOf(usedCodes, i) >= 0 });
            }
            return glyphs;
        }

        private string Read(string name)
        {
            return string.Join("\n", File.ReadAllLines(Path.Combine(this.folder, name)));
        }

        [Fact]
        public void Ili9341ExportWritesHeaderAndTwoRangesOfPackedGlyphs()
        {
            // The used codes 1, 2 and 5 form two runs: 1 to 2, and 5 alone.
            var glyphs = Font(8, 1, 2, 5);
            glyphs[1].Data[0, 0] = 1;
            glyphs[1].Data[0, 1] = 1;
            glyphs[1].Data[1, 2] = 1;

            this.service.Export(glyphs, Path.Combine(this.folder, "MyFont"), ExportFormat.ILI9341_t3);

            var h = this.Read("MyFont.h");
            Assert.StartsWith("#ifndef __MyFont_h__\n#define __MyFont_h__", h);
            Assert.Contains("extern const ILI9341_t3_font_t MyFont;", h);
            var cpp = this.Read("MyFont.cpp");
            Assert.StartsWith("#include \"MyFont.h\"", cpp);
            // The data holds one group of three bytes for each used glyph. Only the group of glyph
            // 1, the glyph with ink, has a nonzero third byte.
            Assert.Contains("MyFont_data[] = {\n  0x16, 0x1C, 0x44, 0x16, 0x1C, 0x00, 0x16, 0x1C, 0x00\n};", cpp);
            Assert.Contains("MyFont_index[] = {\n  0x0F, 0x00\n};", cpp);
            Assert.EndsWith("    1,\n    2,\n    5,\n    5,\n    3,\n    2,\n    2,\n    2,\n    2,\n    2,\n    0,\n    3\n};", cpp);
        }

        [Fact]
        public void Ili9341ExportOfFontWithoutUsedGlyphWritesNothing()
        {
            // Calls the exporter directly. With no used glyph it returns false and leaves the
            // folder empty.
            Assert.False(Services.ExportFormats.ILI9341_t3_Exporter.Export(Font(4), Path.Combine(this.folder, "Empty")));
            Assert.Empty(Directory.GetFiles(this.folder));
        }

        [Fact]
        public void PythonPilExportPacksRowsWithBlankBitsSet()
        {
            // Only glyph 65 is used and exported, as a 10 by 2 glyph with ink at both ends of row
            // 0.
            var glyphs = Font(67, 65);
            glyphs[65].Width = 10;
            glyphs[65].Height = 2;
            glyphs[65].OffsetX = 1;
            glyphs[65].OffsetY = -2;
            glyphs[65].Delta = 11;
            glyphs[65].Data[0, 0] = 1;
            glyphs[65].Data[9, 0] = 1;

            this.service.Export(glyphs, Path.Combine(this.folder, "Small.py"), ExportFormat.PythonPil);

            // Each row is padded to whole bytes, with ink written as 0 and blank written as 1. Row
            // 0 is 0111111110 plus six zero bits, giving 0x7F 0x80. The empty row 1 is ten ones
            // plus padding, giving 0xFF 0xC0.
            Assert.Equal(
                "from FontPrinter import FontGlyph\n\nclass Small:\n    glyphs = {\n        65: FontGlyph(b'\\x7F\\x80\\xFF\\xC0', (10, 2), (1, -2), 11)\n    }",
                this.Read("Small.py"));
        }

        [Fact]
        public void PythonPilExportWithClassesWritesFontPrinterBesideModule()
        {
            // The WithClasses format also writes FontPrinter.py, which defines FontGlyph and
            // FontPrinter, into the module's folder.
            this.service.Export(Font(2, 1), Path.Combine(this.folder, "Small.py"), ExportFormat.PythonPilWithClasses);

            var printer = this.Read("FontPrinter.py");
            Assert.Contains("class FontGlyph:", printer);
            Assert.Contains("class FontPrinter:", printer);
            Assert.Contains("1: FontGlyph(", this.Read("Small.py"));
        }

        [Fact]
        public void UnsupportedFormatIsRefused()
        {
            // 42 matches no ExportFormat member, so Export throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => this.service.Export(Font(1, 0), Path.Combine(this.folder, "x"), (ExportFormat)42));
        }
    }
}
