/*
 * Describes the app's top-level settings as an object graph that can be serialized to XML, and
 * builds that graph from XML text. FromXml deserializes an AppConfiguration and then localizes it.
 * The menu resolves its header, its subtitle and every menu element's placeholder strings, while
 * the multimedia section has nothing to resolve. Once loaded, getElementForZone maps a beacon
 * identifier to the element it points at, and GetExternalAppDownloadLink maps links that use the
 * external-app scheme to one fixed element. StaticAppConfiguration holds app-wide switches as
 * mutable static fields that all callers share.
 */
namespace AppTurismo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using System.IO;
    using AppTurismo.Model.AspectDefinitions;
    using AppTurismo.Model.Elements;
    using AppTurismo.Resources;
    using Xamarin.Forms;
    using EstimoteBeacons;
    using Color = AppTurismo.Model.AspectDefinitions.Color;

    [XmlInclude(typeof(MenuConfiguration))]
    [XmlInclude(typeof(MultimediaAppConfiguration))]
    [XmlInclude(typeof(BaseElement))]
    [XmlInclude(typeof(BeaconDefinition))]
    [XmlInclude(typeof(BaseAspect))]
    [XmlInclude(typeof(ElementId))]
    public class AppConfiguration
    {
        /// <summary>
        /// Prefix that marks a URI as belonging to the external app; only the prefix is compared,
        /// so any text after the colon is accepted.
        /// </summary>
        private const string ARVR_EXTERNAL_APP_URI_SCHEME = "solvidexmedia:";

        public string mainLogo { get; set; }
        public string title { get; set; }
        public string subtitle { get; set; }
        public BaseAspect aspect { get; set; }
        public List<string> supportedLanguages { get; set; }
        public ElementId rootElement { get; set; }
        public MenuConfiguration Menu { get; set; }
        public string defaultThumbnail { get; set; }
        public List<BeaconDefinition> Beacons { get; set; }
        public BaseAspect HeaderAspect { get; set; }
        public MultimediaAppConfiguration MultimediaApp { get; set; }

        /// <summary>
        /// The XML root element must map to AppConfiguration. Localization runs right after
        /// deserialization, so callers get strings already resolved from their placeholders.
        /// </summary>
        public static AppConfiguration FromXml(string xmlString)
        {
            var serializer = new XmlSerializer(typeof(AppConfiguration));
            using (var stringReader = new StringReader(xmlString))
            {
                var element = serializer.Deserialize(stringReader) as AppConfiguration;
                element.LocalizeElement();
                return element;
            }
        }
       
        /// <summary>
        /// Either section may be missing from the XML, so each is checked for null before it is
        /// localized.
        /// </summary>
        private void LocalizeElement()
        {
            if(Menu != null)
                Menu.LocalizeElement();

            if (MultimediaApp != null)
                MultimediaApp.LocalizeElement();
        }

        /// <summary>
        /// A URI that starts with the external-app prefix gives ElementId("about", "download"). A
        /// null, empty or other URI gives null, and that null tells the caller the URI is not for
        /// the external app.
        /// </summary>
        public ElementId GetExternalAppDownloadLink(string uri)
        {
            if (!string.IsNullOrEmpty(uri) && uri.StartsWith(ARVR_EXTERNAL_APP_URI_SCHEME))
            {
                return new ElementId("about", "download");
            }
            else
            {
                return null;
            }
        }

        private static void LogDummyXml()
        {
            var serializer = new XmlSerializer(typeof(AppConfiguration));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, new AppConfiguration()
            {
                title = "title",
                subtitle = "subtitle",
                mainLogo = "logo",
                rootElement = new ElementId("0001", "detail"),
                supportedLanguages = new List<string>
                {
                    "it", "en"
                },
                Menu = new MenuConfiguration
                {
                    Elements = new List<BaseElement>
                    {
                        new BaseElement()
                        {
                            Id = new ElementId("0001", "detail"),
                            Title = "Element 01"
                        },
                        new BaseElement()
                        {
                            Id = new ElementId("0001", "list"),
                            Title = "List 01"
                        }
                    }
                },
                aspect = new BaseAspect()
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
                },
                Beacons = new List<BeaconDefinition>
                {
                    new BeaconDefinition
                    {
                        UUID = "aaa",
                        Major = 1,
                        Minor = 1,
                        Identifier = "test"
                    }
                }
            });
        }

        /// <summary>
        /// Matches Identifier exactly and case-sensitively. When identifiers repeat, the first
        /// definition in the list wins. Null is returned when there are no beacons or no match.
        /// </summary>
        internal ElementId getElementForZone(string zone)
        {
            if (Beacons != null)
            {
                foreach (BeaconDefinition def in Beacons)
                {
                    if (def.Identifier == zone)
                    {
                        return def.Element;
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// One monitored beacon and the element it opens. The constructor gives non-null strings and
    /// zero for major and minor, and GetRegion reads zero as "not set".
    /// </summary>
    public class BeaconDefinition
    {
        public BeaconDefinition()
        {
            Identifier = string.Empty;
            UUID = string.Empty;
            Major = 0;
            Minor = 0;
            Element = null;
        }

        /// <summary>
        /// Requires a non-blank UUID. Zero is accepted for Major and Minor because GetRegion reads
        /// zero as a wildcard; negative values are rejected.
        /// </summary>
        public bool IsValidBeacon()
        {
            return !string.IsNullOrWhiteSpace(UUID) && Major >= 0 && Minor >= 0;
        }

        public string Identifier { get; set; }
        public string UUID { get; set; }
        public int Major { get; set; }
        public int Minor { get; set; }
        public ElementId Element { get; set; }

        internal BeaconRegion GetRegion()
        {
            // Builds the region from the most specific values that are set. Major 3 with Minor 7
            // gives a region for 3/7. Major 3 with Minor 0 gives major 3 with any minor. Major 0
            // drops both, so a Minor such as 5 is ignored when there is no Major.
            if (Minor > 0 && Major > 0)
            {
                return new BeaconRegion(Identifier, UUID, (ushort)Major, (ushort)Minor);
            }
            else if (Major > 0)
            {
                return new BeaconRegion(Identifier, UUID, (ushort)Major, null);
            }
            else
            {
                return new BeaconRegion(Identifier, UUID, null, null);
            }
        }

        internal void LocalizeElement()
        {
        }
    }

    /// <summary>
    /// Identifies an element by Type and Id, both written as XML attributes; the parameterless
    /// constructor serves XmlSerializer.
    /// </summary>
    public class ElementId : IEquatable<ElementId>
    {
        [XmlAttribute]
        public string Type { get; set; }
        [XmlAttribute]
        public string Id { get; set; }

        public ElementId()
        {
        }

        public ElementId(string type, string id)
        {
            Type = type;
            Id = id;
        }

        public override string ToString()
        {
            // Joins the two parts with a dot, e.g. ElementId("about", "download") prints
            // "about.download".
            return Type + "." + Id;
        }

        /// <summary>
        /// Equal only when both Type and Id match under ordinal string comparison; a null argument
        /// is never equal.
        /// </summary>
        public bool Equals(ElementId other)
        {
            return ((other != null) && Id == other.Id && Type == other.Type);
        }

        /// <summary>
        /// Only ids of type "external" run their Id through placeholder resolution, so an Id like
        /// "{Key}" becomes localized text; ids of any other type stay as they are.
        /// </summary>
        internal void Localize()
        {
            if(Type == "external")
                Id = BaseElement.GetLocalizedString(Id);
        }
    }

    /// <summary>
    /// Menu contents and appearance; Elements holds elements whose concrete types come from the
    /// XML.
    /// </summary>
    public class MenuConfiguration
    {
        public string HeaderImage { get; set; }
        public string Subtitle { get; set; }
        public List<BaseElement> Elements { get; set; }
        public BaseAspect Aspect { get; set; }

        /// <summary>
        /// Starts with an empty list, so loops over Elements work even when the XML lists no
        /// elements.
        /// </summary>
        public MenuConfiguration()
        {
            Elements = new List<BaseElement>();
        }

        /// <summary>
        /// Resolves the header image and subtitle placeholders, then calls each element's virtual
        /// LocalizeElement so that subclass overrides also localize their own fields.
        /// </summary>
        public void LocalizeElement()
        {
            HeaderImage = BaseElement.GetLocalizedString(HeaderImage);
            Subtitle = BaseElement.GetLocalizedString(Subtitle);
            if(Elements != null)
            {
                foreach (BaseElement el in Elements)
                {
                    el.LocalizeElement();
                }
            }
        }
    }

    public class MultimediaAppConfiguration
    {
        public DownloadInfo IosDownloadInfo { get; set; }
        public DownloadInfo AndroidDownloadInfo { get; set; }

        /// <summary>
        /// Picks the entry for the platform the app is running on. iOS and Android each have their
        /// own entry and any other platform gets null. Either entry may also be null if the XML
        /// leaves it out.
        /// </summary>
        public DownloadInfo GetDownloadInfo()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                return IosDownloadInfo;
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                return AndroidDownloadInfo;
            }
            else
            {
                return null;
            }
        }

        internal void LocalizeElement()
        {
        }

        public class DownloadInfo
        {
            public string DownloadUrl { get; set; }
            public string FallbackUrl { get; set; }
        }
    }

    /// <summary>
    /// App-wide settings kept in code rather than in the XML. They are plain static fields, so a
    /// change made anywhere is seen everywhere.
    /// </summary>
    public static class StaticAppConfiguration
    {
        /// <summary>
        /// Chooses what the navigation bar shows; the default is the logo.
        /// </summary>
        public static NavigationBarDisplayType NavigationBarType = NavigationBarDisplayType.Logo;
       
        public enum NavigationBarDisplayType
        {
            Logo,
            AppName,
            PageTitle,
        }

        
        /// <summary>
        /// Global switch for beacon use; on by default.
        /// </summary>
        public static bool UseBeacons = true;
    }
}
