/*
 * Holds an immutable float X and Y; subtypes mark absolute, screen and integer points, and
 * ScreenPoint converts to a WPF Point.
 */
using WinPoint = System.Windows.Point;

namespace EmbeddedFontEditor.Controls.Classes
{
    public class BasePoint
    {
        public BasePoint(float x, float y)
        {
            this.X = x;
            this.Y = y;
        }

        public float X { get; }
        public float Y { get; }
    }

    public class IntPoint : BasePoint
    {
        public IntPoint(int x, int y) : base(x, y) { }

        /// <summary>
        /// Hides the float X; the int passes through float, so large values round, e.g. 16777217
        /// returns 16777216.
        /// </summary>
        public new int X => (int)base.X;
        public new int Y => (int)base.Y;
    }

    public class AbsolutePoint : BasePoint
    {
        public AbsolutePoint(float x, float y) : base(x, y) { }
    }

    public class ScreenPoint : BasePoint
    {
        public ScreenPoint(float x, float y) : base(x, y) { }

        public WinPoint ToPoint() => new WinPoint(this.X, this.Y);
    }
}
