// Stand-in for NGraphics: the geometry and drawing types NControlTappable builds; drawing belongs to a renderer, so nothing is drawn.
using System.Collections.Generic;

namespace NGraphics
{
    public struct Color
    {
        public Color(double red, double green, double blue, double alpha = 1)
        {
            R = red;
            G = green;
            B = blue;
            A = alpha;
        }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }
    }

    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; }
        public double Y { get; }
        public double Width { get; }
        public double Height { get; }
    }

    public class Pen
    {
        public Pen(Color color, double width)
        {
            Color = color;
            Width = width;
        }

        public Color Color { get; }
        public double Width { get; }
    }

    public abstract class Brush
    {
    }

    public class SolidBrush : Brush
    {
        public SolidBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }

    public abstract class PathOp
    {
    }

    public class MoveTo : PathOp
    {
        public MoveTo(double x, double y)
        {
            Point = new Point(x, y);
        }

        public Point Point { get; }
    }

    public class LineTo : PathOp
    {
        public LineTo(double x, double y)
        {
            Point = new Point(x, y);
        }

        public Point Point { get; }
    }

    public class CurveTo : PathOp
    {
        public CurveTo(Point control1, Point control2, Point point)
        {
            Control1 = control1;
            Control2 = control2;
            Point = point;
        }

        public Point Control1 { get; }
        public Point Control2 { get; }
        public Point Point { get; }
    }

    public class ClosePath : PathOp
    {
    }

    /// <summary>
    /// The NGraphics ICanvas declares many more drawing calls than these two.
    /// </summary>
    public interface ICanvas
    {
        void DrawEllipse(Rect frame, Pen pen = null, Brush brush = null);
        void DrawPath(IEnumerable<PathOp> ops, Pen pen = null, Brush brush = null);
    }
}
