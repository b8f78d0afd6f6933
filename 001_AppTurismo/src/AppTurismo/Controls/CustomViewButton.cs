using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AppTurismo.Controls
{
    public enum Corner
    {
        All = 0b11010010,
        None = 0b00000001,
        Top = 0b00000110,
        Bottom = 0b00100011,
        Left = 0b00001110,
        Right = 0b00001111,
        TopLeft = 0b00000010,
        TopRight = 0b00000011,
        BottomRight = 0b00000101,
        BottomLeft = 0b00000111
    }
}
