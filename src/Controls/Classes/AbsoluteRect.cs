/*
 * Represents rectangles as a horizontal and a vertical FloatRange, and derives the edges, width
 * and height from those two ranges. Building a FloatRange checks that its bounds are ordered, so
 * every rectangle rejects left greater than right or top greater than bottom. AbsoluteRect adds a
 * center point, and ScreenRect converts itself to a WPF Rect.
 */
using System;

using WinPoint = System.Windows.Point;
using WinRect = System.Windows.Rect;
using WinSize = System.Windows.Size;

namespace EmbeddedFontEditor.Controls.Classes
{
    public class FloatRange
    {
        public FloatRange(float left, float right)
        {
            // Equal bounds pass, giving a zero-length range; for example, left 5 and right 3
            // throws and names the right parameter.
            if (left > right)
            {
                throw new ArgumentOutOfRangeException(nameof(right));
            }

            this.Left = left;
            this.Right = right;
        }

        public float Left { get; }
        public float Right { get; }
    }

    public class BaseRect
    {
        private readonly FloatRange horizontal;
        private readonly FloatRange vertical;

        public BaseRect(float left, float top, float right, float bottom)
        {
            this.horizontal = new FloatRange(left, right);
            // Top is the lower bound of the vertical range, so top 10 with bottom 4 throws.
            this.vertical = new FloatRange(top, bottom);
        }

        public float Left => this.horizontal.Left;
        public float Top => this.vertical.Left;
        public float Right => this.horizontal.Right;
        public float Bottom => this.vertical.Right;
        /// <summary>
        /// With ordered edges this is non-negative; for example, left 2 and right 10 give 8.
        /// </summary>
        public float Width => this.Right - this.Left;
        public float Height => this.Bottom - this.Top;
    }

    public class AbsoluteRect : BaseRect
    {
        public AbsoluteRect(float left, float top, float right, float bottom) : base(left, top, right, bottom) { }

        /// <summary>
        /// This is the midpoint of each range; for example, (0, 0, 4, 2) gives (2, 1).
        /// </summary>
        public AbsolutePoint Center => new AbsolutePoint((this.Left + this.Right) / 2, (this.Top + this.Bottom) / 2);
    }

    public class ScreenRect : BaseRect
    {
        public ScreenRect(float left, float top, float right, float bottom) : base(left, top, right, bottom) { }

        public WinRect ToRect() => new WinRect(new WinPoint(this.Left, this.Top), new WinSize(this.Width, this.Height));
    }
}
