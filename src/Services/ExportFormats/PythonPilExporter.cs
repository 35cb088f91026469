/*
 * Writes a Python module with one class, named after the output file. Its glyphs dict maps each
 * used glyph's code to a FontGlyph built from its packed pixel bytes, (width, height), (offset x,
 * offset y) and advance. ExportWithClasses first writes FontPrinter.py, taken from the
 * Strings.PythonPilClasses text, into the same folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EmbeddedFontEditor.Models;

namespace EmbeddedFontEditor.Services.ExportFormats
{
    public static class PythonPilExporter
    {
        public static void ExportWithClasses(IList<GlyphModel> glyphs, string filename)
        {
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(filename), "FontPrinter.py"), EmbeddedFontEditor.Strings.PythonPilClasses);
            Export(glyphs, filename);
        }

        public static void Export(IList<GlyphModel> glyphs, string fileName)
        {
            StringBuilder result = new StringBuilder();

            string className = Path.GetFileNameWithoutExtension(fileName);

            result.AppendLine("from FontPrinter import FontGlyph").AppendLine();
            result.AppendLine("class " + className + ":").Append("    glyphs = {");

            bool first = true;
            foreach (var glyph in glyphs.Where(g => g.Used))
            {
                if (!first)
                    result.AppendLine(",");
                else
                    result.AppendLine();
                first = false;
                result.Append(String.Format("        {0}: FontGlyph(b'", glyph.Code));
                // Each row is packed separately, with the leftmost pixel in bit 7, padded to a
                // whole byte. Bits are set for pixels whose Data is 0, so a 3-pixel row 1,0,1
                // gives 0x40.
                for (uint y = 0; y < glyph.Height; ++y)
                {
                    byte cur = 0;
                    int bit = 7;
                    for (uint x = 0; x < glyph.Width; ++x)
                    {
                        if (glyph.Data[x, y] == 0)
                            cur |= (byte)(1 << bit);
                        --bit;
                        if (bit < 0)
                        {
                            result.Append(String.Format("\\x{0:X2}", cur));
                            cur = 0;
                            bit = 7;
                        }
                    }
                    // Flushes a partly filled last byte; a width that is a multiple of 8 leaves
                    // bit at 7 and adds nothing.
                    if (bit != 7)
                        result.Append(String.Format("\\x{0:X2}", cur));
                }
                result.Append(String.Format("', ({0}, {1}), ({2}, {3}), {4})", glyph.Width, glyph.Height, glyph.OffsetX, glyph.OffsetY, glyph.Delta));
            }

            result.AppendLine().Append("    }");
            File.WriteAllText(fileName, result.ToString());
        }
    }
}
