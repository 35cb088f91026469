/*
 * Tests of GlyphModel on its own: saving and reading back, resizing, and the events its setters
 * raise.
 */
using EmbeddedFontEditor.Models;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace EmbeddedFontEditor.Tests
{
    public class GlyphModelTests
    {
        [Fact]
        public void SavedFontOpensTheSame()
        {
            var saved = new List<GlyphModel>
            {
                new GlyphModel { Code = 7, Width = 3, Height = 2, OffsetX = -1, OffsetY = 4, Delta = 9, Used = false },
                new GlyphModel { Code = 8, Width = 1, Height = 1 },
            };
            saved[0].Data[2, 1] = 1;
            saved[0].Data[0, 1] = 1;
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // A glyph count precedes the glyphs, and the read loop uses it to know how many glyphs
            // to read.
            writer.Write(saved.Count);
            saved.ForEach(g => g.WriteToStream(writer));

            stream.Position = 0;
            var reader = new BinaryReader(stream);
            var opened = new List<GlyphModel>();
            for (int i = reader.ReadInt32(); i > 0; --i)
            {
                var glyph = new GlyphModel();
                glyph.ReadFromStream(reader);
                opened.Add(glyph);
            }

            Assert.Equal(2, opened.Count);
            for (int i = 0; i < saved.Count; ++i)
            {
                Assert.Equal(
                    (saved[i].Code, saved[i].Width, saved[i].Height, saved[i].OffsetX, saved[i].OffsetY, saved[i].Delta, saved[i].Used),
                    (opened[i].Code, opened[i].Width, opened[i].Height, opened[i].OffsetX, opened[i].OffsetY, opened[i].Delta, opened[i].Used));
                Assert.Equal(saved[i].Data, opened[i].Data);
            }
            // The reader consumed exactly the bytes the writer wrote, so both agree on each
            // glyph's length.
            Assert.Equal(stream.Length, stream.Position);
        }

        [Fact]
        public void ResizeKeepsTheOverlappingPixels()
        {
            var glyph = new GlyphModel { Width = 3, Height = 3 };
            glyph.Data[0, 2] = 1;
            glyph.Data[2, 0] = 1;

            glyph.Width = 2;
            glyph.Height = 4;

            // Width 2 drops column x = 2 and with it the cell (2,0); Height 4 adds a blank row y =
            // 3. The literal lists x = 0 first, so its first row holds the cell (0,2).
            Assert.Equal(new byte[,] { { 0, 0, 1, 0 }, { 0, 0, 0, 0 } }, glyph.Data);
            glyph.Width = 3;
            // The dropped cell comes back as 0, not as the old 1.
            Assert.Equal(0, glyph.Data[2, 0]);
        }

        [Fact]
        public void SettersRaiseTheEventsTheEditorRepaintsOn()
        {
            var glyph = new GlyphModel { Width = 2, Height = 2 };
            var raised = new List<string>();
            glyph.SizeChanged += (s, e) => raised.Add("size");
            glyph.Changed += (s, e) => raised.Add("changed");
            glyph.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            // Width is set to the value it already has and still raises both its events, because
            // the setters do not compare old and new values.
            glyph.Width = 2;
            glyph.OffsetX = 1;
            glyph.OffsetY = 1;
            glyph.Delta = 1;
            glyph.Used = false;
            glyph.NotifyChanged();

            // In each pair the property name comes before the extra event; NotifyChanged adds only
            // the final "changed".
            Assert.Equal(new[] { "Width", "size", "OffsetX", "changed", "OffsetY", "changed", "Delta", "changed", "Used", "changed", "changed" }, raised);
        }
    }
}
