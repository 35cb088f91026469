/*
 * Lists three export formats; their order fixes the underlying values 0, 1 and 2.
 */
namespace EmbeddedFontEditor.Enums
{
    public enum ExportFormat
    {
        ILI9341_t3,
        PythonPil,
        PythonPilWithClasses
    }
}
