/*
 * Holds a width and height with no validation, so negative values are kept; AbsoluteSize adds
 * nothing to its base.
 */
using System.Windows;

namespace EmbeddedFontEditor.Controls.Classes
{
    public class BaseSize
    {
        public BaseSize(float width, float height)
        {
            this.Width = width;
            this.Height = height;
        }

        public float Width { get; }
        public float Height { get; }
    }

    public class AbsoluteSize : BaseSize
    {
        public AbsoluteSize(float width, float height) : base(width, height) { }
    }
}
