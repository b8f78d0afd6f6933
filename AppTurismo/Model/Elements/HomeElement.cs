/*
 * A home page element with a header, an optional tutorial element, child elements and a gallery.
 */
namespace AppTurismo.Model.Elements
{
    using System.Collections.Generic;
    using Xamarin.Forms;

    public class HomeElement : BaseElement
    {
        public string HeaderImage { get; set; }
        public string HeaderTitle { get; set; }
        public string HeaderSubtitle { get; set; }
        public BaseElement TutorialElement { get; set; }
        public List<BaseElement> ChildElements { get; set; }
        public List<ElementGalleryItem> Gallery { get; set; }

        /// <summary>
        /// Localizes recursively. Base fields come first, then each child through its own override,
        /// the header strings, every gallery item, and finally the tutorial. Null lists and a
        /// missing tutorial are skipped.
        /// </summary>
        internal override void LocalizeElement()
        {
            base.LocalizeElement();
            if(ChildElements != null)
            {
                foreach (BaseElement el in ChildElements)
                {
                    el.LocalizeElement();
                }
            }
            HeaderImage = GetLocalizedString(HeaderImage);
            HeaderTitle = GetLocalizedString(HeaderTitle);
            HeaderSubtitle = GetLocalizedString(HeaderSubtitle);
            if(Gallery != null)
            {
                foreach (ElementGalleryItem it in Gallery)
                {
                    it.LocalizeElement();
                }
            }
            if (TutorialElement != null)
            {
                TutorialElement.LocalizeElement();
            }
        }
    }
}
