/*
 * Tests of MainWindowViewModel's glyph commands, run on a view model resolved from a Unity
 * container set up by the application's own Configuration, with glyph 65 selected. The
 * expectations show that every starting glyph is 5 by 5 with zero offsets and delta 6, and that a
 * cell value of 1 is ink. The direction commands take a string parameter, and the traces below
 * show what each value does.
 */
using EmbeddedFontEditor.Dependencies;
using EmbeddedFontEditor.Models;
using EmbeddedFontEditor.ViewModels;
using System.Linq;
using Unity;
using Xunit;

namespace EmbeddedFontEditor.Tests
{
    public class GlyphCommandTests
    {
        private readonly MainWindowViewModel viewModel;

        public GlyphCommandTests()
        {
            var container = new UnityContainer();
            Configuration.Configure(container);
            this.viewModel = container.Resolve<MainWindowViewModel>();
            this.viewModel.CurrentGlyph = this.viewModel.Glyphs[65];
        }

        /// <summary>
        /// Lists the inked cells as (x, y), ordered by x and then by y, so expected arrays must
        /// follow that order.
        /// </summary>
        private static (int, int)[] Ink(GlyphModel glyph)
        {
            return Enumerable.Range(0, glyph.Data.GetLength(0))
                .SelectMany(x => Enumerable.Range(0, glyph.Data.GetLength(1)).Select(y => (x, y)))
                .Where(p => glyph.Data[p.x, p.y] == 1)
                .ToArray();
        }

        [Fact]
        public void OptimizeShrinksGlyphToItsInk()
        {
            var glyph = this.viewModel.CurrentGlyph;
            glyph.Data[1, 2] = 1;
            glyph.Data[3, 3] = 1;

            // Ink at (1,2) and (3,3) spans x 1 to 3 and y 2 to 3. The glyph therefore becomes 3 by
            // 2, its offsets grow by the box corner (1, 2), and the ink moves to (0,0) and (2,1).
            this.viewModel.OptimizeThisCommand.Execute(null);

            Assert.Equal((3u, 2u, 1, 2), (glyph.Width, glyph.Height, glyph.OffsetX, glyph.OffsetY));
            Assert.Equal(new[] { (0, 0), (2, 1) }, Ink(glyph));
        }

        [Fact]
        public void OptimizeAllMakesEmptyGlyphsOnePixel()
        {
            this.viewModel.Glyphs[10].OffsetY = 3;
            this.viewModel.CurrentGlyph.Data[4, 4] = 1;

            // Glyph 10 has no ink and ends 1 by 1 at offset (4, 0), losing its OffsetY of 3. The
            // selected glyph shrinks to its single inked cell at (4,4), which becomes its offset.
            this.viewModel.OptimizeAllCommand.Execute(null);

            var empty = this.viewModel.Glyphs[10];
            Assert.Equal((1u, 1u, 4, 0), (empty.Width, empty.Height, empty.OffsetX, empty.OffsetY));
            Assert.Equal((1u, 1u, 4, 4), (this.viewModel.CurrentGlyph.Width, this.viewModel.CurrentGlyph.Height, this.viewModel.CurrentGlyph.OffsetX, this.viewModel.CurrentGlyph.OffsetY));
        }

        [Theory]
        [InlineData("0", 1, 2)]
        [InlineData("1", 3, 2)]
        [InlineData("2", 2, 1)]
        [InlineData("3", 2, 3)]
        public void ShiftMovesInkOnePixel(string direction, int x, int y)
        {
            this.viewModel.CurrentGlyph.Data[2, 2] = 1;

            this.viewModel.ShiftCommand.Execute(direction);

            // From ink at (2,2), "0" moves it one cell left, "1" right, "2" up and "3" down.
            Assert.Equal(new[] { (x, y) }, Ink(this.viewModel.CurrentGlyph));
        }

        [Fact]
        public void MoveAllOriginsAndDeltasChangeEveryGlyph()
        {
            // Two "0" and one "1" leave OffsetX at 1, and two "3" and one "2" leave OffsetY at -1.
            // Each step moves the offset by one, and opposite steps cancel.
            foreach (var parameter in new[] { "0", "0", "1", "3", "3", "2" })
            {
                this.viewModel.MoveAllOriginsCommand.Execute(parameter);
            }
            // Starting from 6, "1" adds one and "0" takes one away: 6 + 1 + 1 - 1 = 7.
            foreach (var parameter in new[] { "1", "1", "0" })
            {
                this.viewModel.MoveAllDeltasCommand.Execute(parameter);
            }

            Assert.All(this.viewModel.Glyphs, g => Assert.Equal((1, -1, 7u), (g.OffsetX, g.OffsetY, g.Delta)));
        }

        [Fact]
        public void DeltasMinusOneStopsAtZero()
        {
            this.viewModel.Glyphs[0].Delta = 0;

            // Delta is unsigned, and "0" leaves a zero delta at 0 while other glyphs drop from 6
            // to 5.
            this.viewModel.MoveAllDeltasCommand.Execute("0");

            Assert.Equal((0u, 5u), (this.viewModel.Glyphs[0].Delta, this.viewModel.Glyphs[1].Delta));
        }

        [Fact]
        public void GlyphCommandsLeaveFontAsItWasWithoutSelectedGlyph()
        {
            this.viewModel.CurrentGlyph = null;
            this.viewModel.CopySource = this.viewModel.Glyphs[66];

            // With no current glyph these commands change no glyph, even though a copy source is
            // set.
            this.viewModel.OptimizeThisCommand.Execute(null);
            this.viewModel.AlignOriginCommand.Execute("0");
            this.viewModel.AlignOriginCommand.Execute("1");
            this.viewModel.CopyFromCommand.Execute(null);

            Assert.All(this.viewModel.Glyphs, g => Assert.Equal((5u, 5u, 0, 0, 6u), (g.Width, g.Height, g.OffsetX, g.OffsetY, g.Delta)));
        }

        [Fact]
        public void AlignOriginPutsOriginAtFirstInkedColumnAndRow()
        {
            this.viewModel.CurrentGlyph.Data[2, 3] = 1;

            // Ink at (2,3) makes "0" set OffsetX to -2 and "1" set OffsetY to -3.
            this.viewModel.AlignOriginCommand.Execute("0");
            this.viewModel.AlignOriginCommand.Execute("1");

            Assert.Equal((-2, -3), (this.viewModel.CurrentGlyph.OffsetX, this.viewModel.CurrentGlyph.OffsetY));
        }

        [Fact]
        public void CopyFromTakesSizeOffsetsDeltaAndPixelsOfSource()
        {
            var source = this.viewModel.Glyphs[66];
            source.Width = 2;
            source.Height = 7;
            source.OffsetX = -1;
            source.OffsetY = 2;
            source.Delta = 3;
            source.Data[1, 6] = 1;
            this.viewModel.CopySource = source;

            // Every property except Code comes from the source, so the glyph keeps code 65.
            this.viewModel.CopyFromCommand.Execute(null);

            var glyph = this.viewModel.CurrentGlyph;
            Assert.Equal((2u, 7u, -1, 2, 3u), (glyph.Width, glyph.Height, glyph.OffsetX, glyph.OffsetY, glyph.Delta));
            Assert.Equal(source.Data, glyph.Data);
            Assert.Equal(65, glyph.Code);
        }
    }
}
