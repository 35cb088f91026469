/*
 * Routes an export to the matching static exporter by format and throws InvalidOperationException
 * for any other value.
 */
using EmbeddedFontEditor.Enums;
using EmbeddedFontEditor.Models;
using EmbeddedFontEditor.Services.ExportFormats;
using System;
using System.Collections.Generic;

namespace EmbeddedFontEditor.Services
{
    public class ExportService
    {
        public void Export(IList<GlyphModel> glyphs, string filename, ExportFormat format)
        {
            switch (format)
            {
                case ExportFormat.ILI9341_t3:
                    // This exporter writes .h and .cpp files beside filename with its extension
                    // swapped, while the Python exporters write filename itself.
                    ILI9341_t3_Exporter.Export(glyphs, filename);
                    break;
                case ExportFormat.PythonPil:
                    PythonPilExporter.Export(glyphs, filename);
                    break;
                case ExportFormat.PythonPilWithClasses:
                    PythonPilExporter.ExportWithClasses(glyphs, filename);
                    break;
                default:
                    throw new InvalidOperationException("Unsupported export format!");
            }
        }
    }
}
