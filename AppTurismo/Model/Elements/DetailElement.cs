/*
 * Models a detail page and the small records it lists: gallery images with captions, and contact
 * or info rows. DetailElement adds page content and links to related lists and AR/VR elements by
 * ElementId. HasAr and HasVr are derived from whether those ids are set. DetailElement inherits
 * LocalizeElement unchanged, so only the base fields are localized.
 */
namespace AppTurismo.Model.Elements
{
    using System;
    using System.Collections.Generic;
    using Xamarin.Forms;
    using System.Xml.Serialization;

    public class DetailElement : BaseElement
    {
        public string HeaderImage { get; set; }
        public string MainTitle { get; set; }
        public string MainSubtitle { get; set; }
        public string MainText { get; set; }
        public List<string> ExtraImages { get; set; }
        public List<BaseElement> MultimediaElements { get; set; }
        public List<ElementGalleryItem> Gallery { get; set; }
        public List<ElementInfoItem> Infos { get; set; }

        public ElementId ItinerariesListId { get; set; }
        public ElementId FoodListId { get; set; }
        public ElementId SleepListId { get; set; }
        public ElementId ARElementId { get; set; }
        public ElementId VRElementId { get; set; }
        public BaseElement VideoElement { get; set; }

        /// <summary>
        /// Only the getters are overridden. The inherited setters still store a value, for instance
        /// one read from XML, but these getters ignore it and report only whether the matching
        /// element id is present.
        /// </summary>
        public override bool HasAr { get { return ARElementId != null; } }
        public override bool HasVr { get { return VRElementId != null; } }

        public string BookingUrl { get; set; }
        public int AvailablePlaces { get; set; }
    }

    public class ElementGalleryItem
    {
        /// <summary>
        /// The parameterless constructor starts Image as empty for XmlSerializer; Caption stays
        /// null unless one is given.
        /// </summary>
        public ElementGalleryItem() : this(string.Empty)
        { }

        public ElementGalleryItem(string image) : this(image, null)
        { }

        public ElementGalleryItem(string image, string caption)
        {
            Image = image;
            Caption = caption;
        }

        public string Image { get; set; }
        public string Caption { get; set; }
        public string Subtitle { get; set; }

        /// <summary>
        /// Shows the caption when it has visible text, and the image name otherwise.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrWhiteSpace(Caption))
            {
                return Caption;
            }
            else
            {
                return Image;
            }
        }

        internal void LocalizeElement()
        {
            Image = BaseElement.GetLocalizedString(Image);
            Caption = BaseElement.GetLocalizedString(Caption);
            Subtitle = BaseElement.GetLocalizedString(Subtitle);
        }
    }

    public class ElementInfoItem
    {
        /// <summary>
        /// Starts as an empty plain-text row, which is what XmlSerializer creates before filling in
        /// values.
        /// </summary>
        public ElementInfoItem() : this(string.Empty, string.Empty, ElementInfoItemType.Text)
        {}

        public ElementInfoItem(string title, string text, ElementInfoItemType type = ElementInfoItemType.Text)
        {
            Title = title;
            Text = text;
            Type = type;
        }

        public enum ElementInfoItemType
        {
            Text,
            Website,
            Email,
            Phone,
        }

        public ElementInfoItemType Type { get; set; }
        public string Icon { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// Joins title and text with a colon, e.g. "Phone:123".
        /// </summary>
        public override string ToString()
        {
            return Title + ":" + Text;
        }
    }
}
