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
}
