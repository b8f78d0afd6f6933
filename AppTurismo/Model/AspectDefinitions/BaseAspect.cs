/*
 * Holds the visual settings for a screen or element, with defaults for a new instance and a copy
 * constructor for deriving one aspect from another. The colour properties use the model's own
 * Color type, which converts implicitly from Xamarin.Forms colours, so the defaults can be
 * assigned directly.
 */
namespace AppTurismo.Model.AspectDefinitions
{
    using System.Xml.Serialization;
    using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

    public class BaseAspect
    {
        public Color PrimaryColor { get; set; }
        public Color SecondaryColor { get; set; }
        public Color BackgroundColor { get; set; }
        public Color HighlightColor { get; set; }
        public string BackgroundImage { get; set; }
        public TextAttributes TitleText { get; set; }
        public TextAttributes SubtitleText { get; set; }
        public TextAttributes AdditionalText { get; set; }

        public int ListElementHeight { get; set; }

        public BaseAspect()
        {
            PrimaryColor = Xamarin.Forms.Color.Black;
            SecondaryColor = Xamarin.Forms.Color.Gray;
            BackgroundColor = Xamarin.Forms.Color.White;
            HighlightColor = Xamarin.Forms.Color.Blue;
            BackgroundImage = string.Empty;
            ListElementHeight = 120;
        }

        /// <summary>
        /// Copies references, not contents: the copy shares its Color and TextAttributes objects
        /// with the source, so changing one of them affects both aspects. A null source leaves
        /// every property at its type default, e.g. ListElementHeight 0 and null colours, rather
        /// than the values the parameterless constructor sets.
        /// </summary>
        public BaseAspect(BaseAspect other)
        {
            if (other != null)
            {
                PrimaryColor = other.PrimaryColor;
                SecondaryColor = other.SecondaryColor;
                BackgroundColor = other.BackgroundColor;
                HighlightColor = other.HighlightColor;
                BackgroundImage = other.BackgroundImage;
                TitleText = other.TitleText;
                SubtitleText = other.SubtitleText;
                AdditionalText = other.AdditionalText;
                ListElementHeight = other.ListElementHeight;
            }
        }
    }
}
