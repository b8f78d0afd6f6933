/*
 * Text styling for an aspect: the three flags are written as XML attributes, while FontSize and
 * TextColor are written as child elements.
 */
namespace AppTurismo.Model.AspectDefinitions
{
    using System.Xml.Serialization;
    using Xamarin.Forms;

    public class TextAttributes
    {
        [XmlAttribute]
        public bool Bold { get; set; }
        [XmlAttribute]
        public bool Italic { get; set; }
        [XmlAttribute]
        public bool Underlined { get; set; }
        
        public float FontSize { get; set; }
        public Color TextColor { get; set; }

        public TextAttributes()
        {
        }
    }
}
