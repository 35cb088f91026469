/*
 * Holds one glyph of a bitmap font: a character code, a pixel grid indexed [x, y], drawing
 * offsets, an advance (Delta) and a Used flag. Every setter stores its value and then raises
 * PropertyChanged. Width and Height also raise SizeChanged, while the offsets, Delta and Used also
 * raise Changed. Width and Height rebuild the grid at the new size and keep the cells the old and
 * new grids share. WriteToStream and ReadFromStream use one field order, so each reads back what
 * the other wrote.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace EmbeddedFontEditor.Models
{
    public class GlyphModel : INotifyPropertyChanged
    {
        private byte code;
        private uint width;
        private uint height;
        private int offsetX;
        private int offsetY;
        private uint delta;
        private bool used = true;
        /// <summary>
        /// Starts as a 0 by 0 grid and gains cells only once both Width and Height are nonzero,
        /// since each resize allocates exactly width by height.
        /// </summary>
        private byte[,] data = new byte[0, 0];

        public event EventHandler Changed;
        public event EventHandler SizeChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged before the extra event; Code passes a null alsoRaised and so
        /// raises PropertyChanged alone.
        /// </summary>
        private void OnPropertyChanged(string name, EventHandler alsoRaised)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            alsoRaised?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Copies only the region both grids share, so shrinking drops the cells past the new edge
        /// and growing adds zero cells. Setting a 3 by 3 grid to width 2 loses column x = 2, and
        /// widening back to 3 restores that column as zeros.
        /// </summary>
        private void Resize()
        {
            var resized = new byte[this.width, this.height];
            for (int x = 0; x < Math.Min(resized.GetLength(0), this.data.GetLength(0)); ++x)
            {
                for (int y = 0; y < Math.Min(resized.GetLength(1), this.data.GetLength(1)); ++y)
                {
                    resized[x, y] = this.data[x, y];
                }
            }
            this.data = resized;
        }

        /// <summary>
        /// Pixel writes into Data pass through no setter and raise nothing, so this method is how
        /// such writes get announced; it raises Changed alone.
        /// </summary>
        public void NotifyChanged()
        {
            this.Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes a 22-byte header (the one-byte code, five four-byte numbers and a one-byte flag)
        /// and then width times height pixel bytes. A 3 by 2 glyph takes 28 bytes.
        /// </summary>
        public void WriteToStream(BinaryWriter writer)
        {
            writer.Write(this.code);
            writer.Write(this.width);
            writer.Write(this.height);
            writer.Write(this.offsetX);
            writer.Write(this.offsetY);
            writer.Write(this.delta);
            writer.Write(this.used);
            // Rows go out top to bottom with x varying fastest, even though the grid is indexed
            // [x, y].
            for (int y = 0; y < this.height; ++y)
            {
                for (int x = 0; x < this.width; ++x)
                {
                    writer.Write(this.data[x, y]);
                }
            }
        }

        public void ReadFromStream(BinaryReader reader)
        {
            // Goes through the public setters so that Width and Height reallocate the grid to the
            // stored size before the pixel loop fills it.
            this.Code = reader.ReadByte();
            this.Width = reader.ReadUInt32();
            this.Height = reader.ReadUInt32();
            this.OffsetX = reader.ReadInt32();
            this.OffsetY = reader.ReadInt32();
            this.Delta = reader.ReadUInt32();
            this.Used = reader.ReadBoolean();
            for (int y = 0; y < this.height; ++y)
            {
                for (int x = 0; x < this.width; ++x)
                {
                    this.data[x, y] = reader.ReadByte();
                }
            }
        }

        public byte Code
        {
            get => this.code;
            set
            {
                this.code = value;
                this.OnPropertyChanged(nameof(this.Code), null);
            }
        }

        public uint Width
        {
            get => this.width;
            set
            {
                this.width = value;
                this.Resize();
                this.OnPropertyChanged(nameof(this.Width), this.SizeChanged);
            }
        }

        public uint Height
        {
            get => this.height;
            set
            {
                this.height = value;
                this.Resize();
                this.OnPropertyChanged(nameof(this.Height), this.SizeChanged);
            }
        }

        public int OffsetX
        {
            get => this.offsetX;
            set
            {
                this.offsetX = value;
                this.OnPropertyChanged(nameof(this.OffsetX), this.Changed);
            }
        }

        public int OffsetY
        {
            get => this.offsetY;
            set
            {
                this.offsetY = value;
                this.OnPropertyChanged(nameof(this.OffsetY), this.Changed);
            }
        }

        public uint Delta
        {
            get => this.delta;
            set
            {
                this.delta = value;
                this.OnPropertyChanged(nameof(this.Delta), this.Changed);
            }
        }

        public bool Used
        {
            get => this.used;
            set
            {
                this.used = value;
                this.OnPropertyChanged(nameof(this.Used), this.Changed);
            }
        }

        /// <summary>
        /// Returns the live grid, not a copy. Each resize replaces the grid, so a reference kept
        /// across a Width or Height change points at the old cells.
        /// </summary>
        public byte[,] Data => this.data;
    }
}
