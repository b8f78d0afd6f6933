/*
 * An about-page element that localizes its main text and source after the base fields;
 * MoreInfoElementId is left unlocalized.
 */
namespace AppTurismo.Model.Elements
{
    using Xamarin.Forms;

    public class AboutElement : BaseElement
    {
        public string Source { get; set; }
        public string MainText { get; set; }
        public bool PreWrapText { get; set; }

        public ElementId MoreInfoElementId { get; set; }

        internal override void LocalizeElement()
        {
            base.LocalizeElement();
            MainText = BaseElement.GetLocalizedString(MainText);
            Source = BaseElement.GetLocalizedString(Source);
        }
    }
}
