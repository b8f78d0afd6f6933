// Stand-in for Xamarin.Forms value types and enums: Color, Thickness, LayoutOptions, GridLength, Rectangle, Point, Size, image and web sources.
using System;
using System.Globalization;

namespace Xamarin.Forms
{
    /// <summary>
    /// Only eight named colors are defined here, and there are no Hue, Saturation or Luminosity
    /// members; the Xamarin.Forms Color struct carries the full named-color set and those HSL
    /// properties.
    /// </summary>
    [TypeConverter(typeof(ColorTypeConverter))]
    public struct Color : IEquatable<Color>
    {
        readonly bool _isDefault;

        public Color(double r, double g, double b, double a)
        {
            R = Clamp(r);
            G = Clamp(g);
            B = Clamp(b);
            A = Clamp(a);
            _isDefault = false;
        }

        public Color(double r, double g, double b) : this(r, g, b, 1)
        {
        }

        static double Clamp(double v) => Math.Min(1, Math.Max(0, v));

        Color(bool isDefault)
        {
            R = G = B = A = -1;
            _isDefault = isDefault;
        }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }
        public bool IsDefault => _isDefault;

        public static readonly Color Default = new Color(true);
        public static readonly Color Transparent = new Color(1, 1, 1, 0);
        public static readonly Color Black = new Color(0, 0, 0);
        public static readonly Color White = new Color(1, 1, 1);
        public static readonly Color Gray = FromRgb(128, 128, 128);
        public static readonly Color LightGray = FromRgb(211, 211, 211);
        public static readonly Color Red = FromRgb(255, 0, 0);
        public static readonly Color Blue = FromRgb(0, 0, 255);

        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);

        /// <summary>Reads #RGB, #ARGB, #RRGGBB and #AARRGGBB (leading '#' optional); anything else gives Default.</summary>
        public static Color FromHex(string hex)
        {
            hex = hex?.Trim().TrimStart('#');
            if (hex == null || (hex.Length != 3 && hex.Length != 4 && hex.Length != 6 && hex.Length != 8)
                || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _))
                return Default;
            if (hex.Length <= 4)
            {
                var wide = "";
                foreach (var c in hex)
                    wide += new string(c, 2);
                hex = wide;
            }
            if (hex.Length == 6)
                hex = "FF" + hex;
            int Part(int i) => int.Parse(hex.Substring(i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return FromRgba(Part(2), Part(4), Part(6), Part(0));
        }

        public bool Equals(Color other) => _isDefault == other._isDefault && R == other.R && G == other.G && B == other.B && A == other.A;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(R, G, B, A, _isDefault);
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);

        /// <summary>
        /// Xamarin.Forms also prints Hue, Saturation and Luminosity after B. This stub stops at B,
        /// so text compared against real output will differ.
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "[Color: A={0}, R={1}, G={2}, B={3}]", A, R, G, B);
    }

    /// <summary>
    /// Unlike Xamarin.Forms Thickness, this stub has no HorizontalThickness or VerticalThickness
    /// sums and no implicit conversion from Size.
    /// </summary>
    [TypeConverter(typeof(ThicknessTypeConverter))]
    public struct Thickness : IEquatable<Thickness>
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize)
        {
        }

        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);

        public bool Equals(Thickness o) => Left == o.Left && Top == o.Top && Right == o.Right && Bottom == o.Bottom;
        public override bool Equals(object obj) => obj is Thickness t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
        public static bool operator ==(Thickness a, Thickness b) => a.Equals(b);
        public static bool operator !=(Thickness a, Thickness b) => !a.Equals(b);
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    [TypeConverter(typeof(LayoutOptionsConverter))]
    public struct LayoutOptions : IEquatable<LayoutOptions>
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands)
        {
            Alignment = alignment;
            Expands = expands;
        }

        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);

        public bool Equals(LayoutOptions o) => Alignment == o.Alignment && Expands == o.Expands;
        public override bool Equals(object obj) => obj is LayoutOptions o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(Alignment, Expands);
    }

    public enum GridUnitType { Absolute, Star, Auto }

    /// <summary>
    /// The IsAbsolute, IsAuto and IsStar helpers of Xamarin.Forms GridLength are absent here, so
    /// callers must test GridUnitType directly.
    /// </summary>
    [TypeConverter(typeof(GridLengthTypeConverter))]
    public struct GridLength : IEquatable<GridLength>
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute)
        {
        }

        public GridLength(double value, GridUnitType type)
        {
            if (value < 0 || double.IsNaN(value))
                throw new ArgumentException("value is less than 0 or is not a number", nameof(value));
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }

        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);

        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);

        public bool Equals(GridLength o) => Value == o.Value && GridUnitType == o.GridUnitType;
        public override bool Equals(object obj) => obj is GridLength g && Equals(g);
        public override int GetHashCode() => HashCode.Combine(Value, GridUnitType);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}.{1}", Value, GridUnitType);
    }

    [TypeConverter(typeof(RectangleTypeConverter))]
    public struct Rectangle : IEquatable<Rectangle>
    {
        public Rectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public bool Equals(Rectangle o) => X == o.X && Y == o.Y && Width == o.Width && Height == o.Height;
        public override bool Equals(object obj) => obj is Rectangle r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);
        public static bool operator ==(Rectangle a, Rectangle b) => a.Equals(b);
        public static bool operator !=(Rectangle a, Rectangle b) => !a.Equals(b);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{X={0} Y={1} Width={2} Height={3}}}", X, Y, Width, Height);
    }

    public struct Point : IEquatable<Point>
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        public bool Equals(Point o) => X == o.X && Y == o.Y;
        public override bool Equals(object obj) => obj is Point p && Equals(p);
        public override int GetHashCode() => HashCode.Combine(X, Y);
    }

    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollOrientation { Vertical, Horizontal, Both }
    public enum ScrollToPosition { MakeVisible, Start, Center, End }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum TextAlignment { Start, Center, End }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum NamedSize { Default, Micro, Small, Medium, Large }
    public enum SeparatorVisibility { Default, None }
    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8,
        PositionProportional = 3, SizeProportional = 12, All = ~0,
    }

    [TypeConverter(typeof(ImageSourceConverter))]
    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        /// <summary>
        /// FromUri and the Uri conversion below accept a relative Uri in this stub, while
        /// Xamarin.Forms throws ArgumentException for one. The string conversion is unaffected
        /// because it only builds a Uri when UriKind.Absolute parsing succeeds.
        /// </summary>
        public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };

        public static implicit operator ImageSource(string source)
            => source == null ? null : Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);

        public static implicit operator ImageSource(Uri uri) => uri == null ? null : FromUri(uri);
    }

    [TypeConverter(typeof(FileImageSourceConverter))]
    public sealed class FileImageSource : ImageSource
    {
        public static readonly BindableProperty FileProperty = BindableProperty.Create(nameof(File), typeof(string), typeof(FileImageSource), null);

        public string File { get => (string)GetValue(FileProperty); set => SetValue(FileProperty, value); }

        public static implicit operator FileImageSource(string file) => file == null ? null : new FileImageSource { File = file };
        public static implicit operator string(FileImageSource file) => file?.File;

        public override string ToString() => File;
    }

    public sealed class UriImageSource : ImageSource
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(Uri), typeof(UriImageSource), null);

        public Uri Uri { get => (Uri)GetValue(UriProperty); set => SetValue(UriProperty, value); }

        public override string ToString() => Uri?.ToString();
    }

    [TypeConverter(typeof(WebViewSourceTypeConverter))]
    public abstract class WebViewSource : BindableObject
    {
        public static implicit operator WebViewSource(string url) => url == null ? null : new UrlWebViewSource { Url = url };
        public static implicit operator WebViewSource(Uri url) => url == null ? null : new UrlWebViewSource { Url = url.AbsoluteUri };
    }

    public class UrlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty UrlProperty = BindableProperty.Create(nameof(Url), typeof(string), typeof(UrlWebViewSource), null);

        public string Url { get => (string)GetValue(UrlProperty); set => SetValue(UrlProperty, value); }
    }

    public class HtmlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty HtmlProperty = BindableProperty.Create(nameof(Html), typeof(string), typeof(HtmlWebViewSource), null);
        public static readonly BindableProperty BaseUrlProperty = BindableProperty.Create(nameof(BaseUrl), typeof(string), typeof(HtmlWebViewSource), null);

        public string Html { get => (string)GetValue(HtmlProperty); set => SetValue(HtmlProperty, value); }
        public string BaseUrl { get => (string)GetValue(BaseUrlProperty); set => SetValue(BaseUrlProperty, value); }
    }
}
