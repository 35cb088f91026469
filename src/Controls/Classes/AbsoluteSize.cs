using System.Windows;

namespace EmbeddedFontEditor.Controls.Classes
{
    public class AbsoluteSize : BaseSize
    {
        public AbsoluteSize(float width, float height) : base(width, height) { }
    }
}
