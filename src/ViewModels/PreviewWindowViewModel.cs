/*
 * Renders a preview of text in the font into a WPF bitmap during construction. It draws either the
 * whole font or the glyphs picked by each character of the preview string, and glyphs not marked
 * Used are skipped. Pixels are plotted onto a white GDI+ bitmap that is then converted to a
 * BitmapSource.
 */
using EmbeddedFontEditor.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace EmbeddedFontEditor.ViewModels
{
    public class PreviewWindowViewModel
    {
        public PreviewWindowViewModel(IList<GlyphModel> glyphs, string previewString)
        {
			IList<GlyphModel> glyphsToPreview;
			if (string.IsNullOrEmpty(previewString))
			{
				glyphsToPreview = glyphs.ToList();
			}
			else
			{
				// Each character takes the first glyph whose Code equals it, and characters with
				// no match are dropped.
				glyphsToPreview = previewString.Select(c => glyphs.FirstOrDefault(g => g.Code == c)).Where(g => g != null).ToList();
			}
			var textWidth = glyphsToPreview.Where(g => g.Used).Aggregate(0, (prev, glyph) => prev + (int)glyph.Delta);
			var maxDelta = (int)glyphsToPreview.Where(g => g.Used).Select(g => g.Delta).DefaultIfEmpty(1u).Max();
			var maxHeight = (int)glyphsToPreview.Where(g => g.Used).Select(g => g.Height).DefaultIfEmpty(1u).Max();

			// The canvas is the total advance plus one maximum advance of margin on each side, and
			// three maximum heights tall. For example, three glyphs of advance 6 and height 8 give
			// 30x24 with the pen at (6, 8).
			var bitmap = new Bitmap(textWidth + 2 * maxDelta, 3 * maxHeight, PixelFormat.Format24bppRgb);
			using (var g = Graphics.FromImage(bitmap))
			{
				g.FillRectangle(Brushes.White, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
				Point p = new Point(maxDelta, maxHeight);
				for (int i = 0; i < glyphsToPreview.Count; ++i)
				{
					var glyph = glyphsToPreview[i];
					if (glyph.Used)
					{
						var pos = new Point(p.X + glyph.OffsetX, p.Y + glyph.OffsetY);
						for (uint x = 0; x < glyph.Width; ++x)
						{
							for (uint y = 0; y < glyph.Height; ++y)
							{
								if (glyph.Data[x, y] == 1)
								{
									// Pixels pushed outside the canvas by offsets are skipped
									// instead of being passed to SetPixel.
									if (pos.X + (int)x >= 0 && pos.Y + (int)y >= 0 && pos.X + x < bitmap.Width && pos.Y + y < bitmap.Height)
									{
										bitmap.SetPixel(pos.X + (int)x, pos.Y + (int)y, Color.Black);
									}
								}
							}
						}
						p = new Point(p.X + (int)glyph.Delta, p.Y);
					}
				}
			}
			Image = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
				bitmap.GetHbitmap(),
				IntPtr.Zero,
				System.Windows.Int32Rect.Empty,
				BitmapSizeOptions.FromWidthAndHeight(bitmap.Width, bitmap.Height));

			Width = bitmap.Width;
			Height = bitmap.Height;
		}


		public BitmapSource Image { get; }
		public int Width { get; }
		public int Height { get; }
	}
}
