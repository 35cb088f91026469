/*
 * Holds one static read-only flag with no initializer, so it is false.
 */
namespace EmbeddedFontEditor.Diagnostics
{
    public static class DebugSettings
    {
        public static readonly bool OutputDebug;
    }
}
