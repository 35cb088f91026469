/*
 * Unit tests for BitBuffer's bit order, signed values, padding, Pack and argument checks.
 */
using EmbeddedFontEditor.Infrastructure;
using System;
using Xunit;

namespace EmbeddedFontEditor.Tests
{
    public class BitBufferTests
    {
        [Fact]
        public void PacksBitsHighFirstWithSignedValuesAndPadding()
        {
            var buffer = new BitBuffer();
            buffer.PushBit(1);
            buffer.PushUnsignedInt(5, 4);
            buffer.PadToByte();
            buffer.PushSignedInt(-2, 3);
            buffer.PushUnsignedInt(1, 0);

            // Trace: the bit 1 followed by 5 written as 0101 gives 10101. Padding makes that
            // 10101000 (0xA8) and brings the count to bit 8. Writing -2 in 3 bits adds 110, and
            // the zero-width push adds nothing, so the count reaches 11 bits. The last byte packs
            // as 11000000 (0xC0).
            Assert.Equal(11u, buffer.CurrentBit);
            Assert.Equal(new byte[] { 0xA8, 0xC0 }, buffer.Pack());
            // Pack empties the buffer, so a second call returns no bytes.
            Assert.Equal(0u, buffer.CurrentBit);
            Assert.Empty(buffer.Pack());
        }

        [Fact]
        public void RefusesValuesOutOfRange()
        {
            var buffer = new BitBuffer();
            Assert.Throws<ArgumentOutOfRangeException>(() => buffer.PushBit(2));
            // A width of 33 throws for both kinds of integer, and no rejected push moves
            // CurrentBit.
            Assert.Throws<ArgumentOutOfRangeException>(() => buffer.PushUnsignedInt(0, 33));
            Assert.Throws<ArgumentOutOfRangeException>(() => buffer.PushSignedInt(0, 33));
            Assert.Equal(0u, buffer.CurrentBit);
        }
    }
}
