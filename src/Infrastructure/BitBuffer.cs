/*
 * Packs a stream of single bits into bytes, first bit highest. The integer pushers and the padding
 * all feed PushBit. Pack zero-fills any partial byte, hands over the finished bytes and resets the
 * buffer, so one instance can build several streams in turn.
 */
using System;
using System.Collections.Generic;

namespace EmbeddedFontEditor.Infrastructure
{
    public class BitBuffer
    {
        private uint currentBit = 0;
        private List<byte> data = new List<byte>();
        private List<byte> bits = new List<byte>();

        public void PushBit(byte bit)
        {
            if (bit > 1) throw new ArgumentOutOfRangeException("bit");
            bits.Add(bit);
            ++currentBit;
            // Each full group of eight becomes one byte with the earliest bit highest: pushing
            // 1,0,0,0,0,0,0,1 appends 0x81.
            if (bits.Count == 8)
            {
                byte val = 0;
                for (int i = 0; i < 8; ++i)
                {
                    val <<= 1;
                    val |= bits[i];
                }
                data.Add(val);
                bits.Clear();
            }
        }

        public void PushUnsignedInt(uint value, byte bits)
        {
            if (bits > 32) throw new ArgumentOutOfRangeException("bits");
            // Bits go out from the highest requested bit down to bit 0, so value 5 with 3 bits
            // pushes 1,0,1; bits above the requested width are dropped.
            for (int i = bits; i > 0; --i)
            {
                PushBit((byte)(((value & (1 << (i - 1))) == 0) ? 0 : 1));
            }
        }

        /// <summary>
        /// Writes the low bits of the two's-complement form, so -1 in 3 bits pushes 1,1,1.
        /// </summary>
        public void PushSignedInt(int value, byte bits)
        {
            if (bits > 32) throw new ArgumentOutOfRangeException("bits");
            for (int i = bits; i > 0; --i)
            {
                PushBit((byte)(((value & (1 << (i - 1))) == 0) ? 0 : 1));
            }
        }

        public void PadToByte()
        {
            while ((currentBit % 8) != 0)
                PushBit(0);
        }

        public List<byte> Pack()
        {
            while (bits.Count > 0)
                PushBit(0);
            List<byte> result = data;
            data = new List<byte>();
            currentBit = 0;
            return result;
        }

        public uint CurrentBit { get { return currentBit; } }
    }
}
