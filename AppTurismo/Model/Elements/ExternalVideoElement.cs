/*
 * An element with one source string, which is localized after the base fields.
 */
namespace AppTurismo.Model.Elements
{
    using Xamarin.Forms;

    public class ExternalVideoElement : BaseElement
    {
        public string Source { get; set; }

        internal override void LocalizeElement()
        {
            base.LocalizeElement();
            Source = GetLocalizedString(Source);
        }
    }
}
