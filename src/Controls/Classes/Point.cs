using WinPoint = System.Windows.Point;

namespace EmbeddedFontEditor.Controls.Classes
{
    public class IntPoint : BasePoint
    {
        public IntPoint(int x, int y) : base(x, y) { }
    }

    public class AbsolutePoint : BasePoint
    {
        public AbsolutePoint(float x, float y) : base(x, y) { }
    }

    public class ScreenPoint : BasePoint
    {
        public ScreenPoint(float x, float y) : base(x, y) { }
    }
}
