/*
 * Stores an RGBA colour as four floats so it can be written as XML attributes, and converts
 * implicitly to and from Xamarin.Forms.Color. Hex is a second text form of the same colour. Its
 * setter parses the text through Xamarin.Forms and copies the channels back into R, G, B and A.
 */
namespace AppTurismo.Model.AspectDefinitions
{
    using System.Xml.Serialization;
    using Xamarin.Forms;

    public class Color
    {
        public Color()
        {
        }

        public Color(double r, double g, double b, double a)
        {
            R = (float)r;
            G = (float)g;
            B = (float)b;
            A = (float)a;
        }

        [XmlAttribute]
        public float R { get; set; }
        [XmlAttribute]
        public float G { get; set; }
        [XmlAttribute]
        public float B { get; set; }
        [XmlAttribute]
        public float A { get; set; }

        [XmlAttribute]
        public string Hex
        {
            get
            {
                // Each channel is scaled to 0–255, truncated, and written as two hex digits in R,
                // G, B, A order. E.g. R=1, G=0.5, B=0, A=1 gives 255, 127, 0, 255 and "#FF7F00FF".
                int r = (int)(R * 255.0f);
                int g = (int)(G * 255.0f);
                int b = (int)(B * 255.0f);
                int a = (int)(A * 255.0f);
                return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", r, g, b, a);
            }
            set
            {
                FromXamarinColor(Xamarin.Forms.Color.FromHex(value));
            }
        }

        public static implicit operator Xamarin.Forms.Color(Color c)
        {
            return c.ToXamarinColor();
        }

        public static implicit operator Color(Xamarin.Forms.Color xfc)
        {
            return new Color(xfc.R, xfc.G, xfc.B, xfc.A);
        }

        public Xamarin.Forms.Color ToXamarinColor()
        {
            return new Xamarin.Forms.Color(R, G, B, A);
        }

        public void FromXamarinColor(Xamarin.Forms.Color value)
        {
            R = (float)value.R;
            G = (float)value.G;
            B = (float)value.B;
            A = (float)value.A;
        }

        public override string ToString()
        {
            return ToXamarinColor().ToString();
        }
    }
}
