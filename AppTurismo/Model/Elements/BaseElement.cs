/*
 * Defines the data shared by every content element and the logic all of them use. That logic loads
 * an element of a given type from XML and resolves placeholder strings into localized text. It
 * also decides whether the element passes list filters, a distance range or a text search. FromXml
 * deserializes and then calls the virtual LocalizeElement, which subclasses extend to localize
 * their own fields after the base ones. GetLocalizedString is static, and configuration and
 * gallery classes also use it to resolve "{key}" strings.
 */
namespace AppTurismo.Model.Elements
{
    using AppTurismo.Model.AspectDefinitions;
    using AppTurismo.Resources;
    using AppTurismo.Utility;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using System.Xml.Serialization;

    public class BaseElement
    {

        public ElementId Id { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Eyelet { get; set; }
        public string Icon { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public BaseAspect Aspect { get; set; }
        public List<FilterMatch> FilterMatches { get; set; }
        public virtual bool HasAr { get; set; }
        public virtual bool HasVr { get; set; }
        public virtual bool HasBeacon { get; set; }
        public virtual bool HasSensorialProfile { get; set; }

        /// <summary>
        /// New elements are enabled, including ones read from XML that leaves this value out.
        /// </summary>
        public bool Enabled { get; set; } = true;

        public BaseElement() { }

        /// <summary>
        /// Ignores a null or empty filter id or value. The list is created on first use, so
        /// FilterMatches stays null for elements that have no matches; duplicates are kept.
        /// </summary>
        public void AddFilterMatch(string filter, string value)
        {
            if (string.IsNullOrEmpty(filter) || string.IsNullOrEmpty(value))
            {
                return;
            }

            if (FilterMatches == null)
            {
                FilterMatches = new List<FilterMatch>();
            }
            FilterMatches.Add(new FilterMatch(filter, value));
        }

        /// <summary>
        /// Passes only when every filter accepts the element. Each match whose Filter equals a
        /// filter's Id must carry a value that filter accepts. A filter with no match on the
        /// element is passed only when nothing is selected in it. E.g. with a category filter where
        /// only "museum" is selected, category=museum passes, category=park fails, and no category
        /// match fails. A null filter list accepts everything.
        /// </summary>
        public bool IsInFilters(List<ListElementFilter> filters)
        {
            if (filters == null)
            {
                return true;
            }

            foreach (var matcher in filters)
            {
                bool matched = false;
                if (FilterMatches != null)
                {
                    foreach (var match in FilterMatches)
                    {
                        if (matcher.Id == match.Filter)
                        {
                            matched = true;
                            if (!matcher.Matches(match.Value))
                            {
                                return false;
                            }
                        }
                    }
                }
                if (!matched && !matcher.NothingSelected())
                {
                    return false;
                }
            }

            return true;
        }

        public bool IsPositionPresent
        {
            get
            {
                return Latitude.HasValue && Longitude.HasValue;
            }
        }

        /// <summary>
        /// Deserializes on a thread-pool thread. t must be the concrete element type of the XML
        /// root being read, and the element is localized before it is returned.
        /// </summary>
        public static async Task<BaseElement> FromXml(string xmlData, Type t)
        {
            return await Task.Run(() =>
            {
                var serializer = new XmlSerializer(t);
                using (var stringReader = new StringReader(xmlData))
                {
                    var element = serializer.Deserialize(stringReader) as BaseElement;
                    element.LocalizeElement();
                    return element;
                }
            });
        }

        /// <summary>
        /// Overrides call this base version first; Id must not be null because it is localized here
        /// as well.
        /// </summary>
        internal virtual void LocalizeElement()
        {
            Title = GetLocalizedString(Title);
            Subtitle = GetLocalizedString(Subtitle);
            Id.Localize();
        }

        private static void LogDummyXml()
        {
            var serializer = new XmlSerializer(typeof(BaseElement));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, new BaseElement()
            {
                Icon = "icon",
                Id = new ElementId("base", "01"),
                Title = "title",
                Subtitle = "subtitle",
                Latitude = 1.1,
                Longitude = 1.1,
                Aspect = new BaseAspect()
                {
                    PrimaryColor = new Color(1.0f, 1.0f, 1.0f, 1.0f),
                    SecondaryColor = new Color(1.0f, 1.0f, 1.0f, 1.0f),
                    HighlightColor = new Color(1.0f, 1.0f, 1.0f, 1.0f),
                    BackgroundColor = new Color(1.0f, 1.0f, 1.0f, 1.0f),
                    BackgroundImage = "background",
                    TitleText = new TextAttributes()
                    {
                        Bold = false,
                        Italic = false,
                        Underlined = false,
                        FontSize = 10,
                        TextColor = new Color(1.0f, 1.0f, 1.0f, 1.0f),
                    },
                    SubtitleText = new TextAttributes()
                    {
                        Bold = false,
                        Italic = false,
                        Underlined = false,
                        FontSize = 10,
                        TextColor = new Color(1.0f, 1.0f, 1.0f, 1.0f),
                    },
                    AdditionalText = new TextAttributes()
                    {
                        Bold = false,
                        Italic = false,
                        Underlined = false,
                        FontSize = 10,
                        TextColor = new Color(1.0f, 1.0f, 1.0f, 1.0f),
                    },
                }
            });
        }

        /// <summary>
        /// Elements without both coordinates are never in range. Otherwise the distance from the
        /// given point, as computed by Location.distanceInKmBetweenEarthCoordinates, must not
        /// exceed range, so range is in that method's unit.
        /// </summary>
        internal bool IsInRange(double latitude, double longitude, double range)
        {
            if (!IsPositionPresent)
            {
                return false;
            }
            var distance = Location.distanceInKmBetweenEarthCoordinates(latitude, longitude, Latitude.Value, Longitude.Value);
            return (distance) <= range;
        }

        internal bool IsInTextSearch(string text)
        {
            // Blank text matches every element. Otherwise the upper-cased text must occur inside
            // the upper-cased Title, e.g. "mus" matches "Museo". A null Title makes the comparison
            // null, which counts as false.
            return string.IsNullOrWhiteSpace(text) || (Title?.ToUpperInvariant().IndexOf(text.ToUpperInvariant()) >= 0);
        }

        /// <summary>
        /// Only a non-blank string wrapped in braces is treated as a key. "{Welcome}" is looked up
        /// as "Welcome" in the Localization resources, while "Welcome" or "{Welcome" comes back
        /// unchanged. Null and blank strings also come back unchanged.
        /// </summary>
        public static string GetLocalizedString(string str)
        {
            if (!string.IsNullOrWhiteSpace(str))
            {
                bool startsWithPlaceholder = str.StartsWith("{");
                bool endsWithPlaceholder = str.EndsWith("}");
                bool isPlaceholder = startsWithPlaceholder && endsWithPlaceholder;
                if (isPlaceholder)
                {
                    string key = str.Substring(1, str.Length - 2);
                    return Localization.ResourceManager.GetString(key);
                }
            }
            return str;
        }
    }

    /// <summary>
    /// One filter value carried by an element: Filter holds a ListElementFilter Id and Value holds
    /// an option Id.
    /// </summary>
    public class FilterMatch
    {
        public string Filter { get; set; }
        public string Value { get; set; }

        public FilterMatch()
        { }

        public FilterMatch(string filterId, string value)
        {
            Filter = filterId;
            Value = value;
        }
    }
}
