/*
 * Turns a GDI+ font into 256 glyph models indexed by character code. Codes 0x20 to 0x7E are each
 * measured, drawn black on white without antialiasing into a bitmap of the measured size, and
 * thresholded into pixels; all other codes get 1x1 unused placeholders. Advance and x offset come
 * from the font's text metrics, which GetFontMetrics reads through GDI interop on a device context
 * borrowed from a 1x1 bitmap.
 */
using EmbeddedFontEditor.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace EmbeddedFontEditor.Tools
{
    public static class FontProcessor
    {
        /// <summary>
        /// The sequential layout mirrors the Win32 TEXTMETRICW structure field by field, and the
        /// Unicode form makes the character fields 16-bit, so the order and types here must not
        /// change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct TEXTMETRICW
        {
            public int tmHeight;
            public int tmAscent;
            public int tmDescent;
            public int tmInternalLeading;
            public int tmExternalLeading;
            public int tmAveCharWidth;
            public int tmMaxCharWidth;
            public int tmWeight;
            public int tmOverhang;
            public int tmDigitizedAspectX;
            public int tmDigitizedAspectY;
            public ushort tmFirstChar;
            public ushort tmLastChar;
            public ushort tmDefaultChar;
            public ushort tmBreakChar;
            public byte tmItalic;
            public byte tmUnderlined;
            public byte tmStruckOut;
            public byte tmPitchAndFamily;
            public byte tmCharSet;
        }

        [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
        private static extern bool GetTextMetrics(IntPtr hdc, out TEXTMETRICW lptm);
        [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool DeleteObject(IntPtr hObject);
        [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiObj);

        /// <summary>
        /// Selects an HFONT made from the font into the context's HDC and reads the metrics. In
        /// finally it puts the previous font back before deleting the HFONT, since GDI should not
        /// delete a font still selected into a DC, and then releases the HDC.
        /// </summary>
        static TEXTMETRICW GetFontMetrics(IDeviceContext dc, Font font)
        {
            TEXTMETRICW metrics = new TEXTMETRICW();
            IntPtr hdc = IntPtr.Zero, fontHandler = IntPtr.Zero, oldFontHandler = IntPtr.Zero;
            try
            {
                // get font handler
                hdc = dc.GetHdc();
                fontHandler = font.ToHfont();
                oldFontHandler = SelectObject(hdc, fontHandler);
                // populate relevant structures
                GetTextMetrics(hdc, out metrics);
            }
            finally
            {
                // free resources
                if (oldFontHandler != IntPtr.Zero) SelectObject(hdc, oldFontHandler);
                if (fontHandler != IntPtr.Zero) DeleteObject(fontHandler);
                dc.ReleaseHdc();
            }
            return metrics;
        }

        public static List<GlyphModel> GenerateModels(Font font)
        {
            List<GlyphModel> models = new List<GlyphModel>();

            // Control codes below 0x20 are unused 1x1 placeholders so that list position equals
            // character code.
            for (int i = 0; i < 0x20; ++i)
            {
                models.Add(new GlyphModel() { Code = (byte)i, Delta = 1, Width = 1, Height = 1, OffsetX = 0, OffsetY = 0, Used = false });
            }

            using (Graphics evalGraphics = Graphics.FromImage(new Bitmap(1, 1, PixelFormat.Format24bppRgb)))
            {
                var metric = GetFontMetrics(evalGraphics, font);
                for (int i = 0x20; i < 0x7F; i++)
                {
                    char currentChar = Convert.ToChar(i);
                    var format = new StringFormat()
                    {
                        Alignment = StringAlignment.Near,
                        FormatFlags = StringFormatFlags.FitBlackBox,
                        LineAlignment = StringAlignment.Near
                    };
                    // The measured size, truncated to whole pixels, sets both the bitmap size and
                    // the glyph's width and height.
                    var dim = evalGraphics.MeasureString(currentChar.ToString(), font, new PointF(0, 0), format);
                    using (var tempImg = new Bitmap((int)dim.Width, (int)dim.Height, PixelFormat.Format24bppRgb))
                    using (var graphics = Graphics.FromImage(tempImg))
                    {
                        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                        // Single-bit grid-fit rendering keeps pixels pure black or white, so the
                        // threshold below does not depend on smoothing.
                        graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                        graphics.FillRectangle(Brushes.White, new Rectangle(0, 0, (int) dim.Width, (int) dim.Height));
                        graphics.DrawString(currentChar.ToString(), font, Brushes.Black, new Point(0, 0), format);
                        // Advance is the width less both leading values, at least 1: width 12 with
                        // internal leading 2 and external leading 0 gives 10. OffsetX shifts the
                        // glyph left by the internal leading.
                        GlyphModel m = new GlyphModel()
                        {
                            Code = (byte)i,
                            Height = (uint)dim.Height,
                            Width = (uint)dim.Width,
                            Delta = (uint) Math.Max(1f, dim.Width - metric.tmExternalLeading - metric.tmInternalLeading),
                            OffsetX = -metric.tmInternalLeading,
                            OffsetY = 0,
                            Used = true
                        };
                        for (int y = 0; y < (int)dim.Height; ++y)
                            for (int x = 0; x < (int)dim.Width; ++x)
                            {
                                var color = tempImg.GetPixel(x, y);
                                // Dark pixels, with a red channel under 128, become ink 1; Data is
                                // indexed [x, y].
                                if (color.R < 128)
                                {
                                    m.Data[x, y] = 1;
                                }
                                else
                                {
                                    m.Data[x, y] = 0;
                                }
                            }
                        models.Add(m);
                    }
                }
            }
            // Codes 0x7F to 0xFF complete the 256 entries as unused placeholders.
            for (int i = 0x7F; i < 0x100; ++i)
            {
                models.Add(new GlyphModel() { Code = (byte)i, Delta = 1, Width = 1, Height = 1, OffsetX = 0, OffsetY = 0, Used = false });
            }
            return models;
        }
    }
}
