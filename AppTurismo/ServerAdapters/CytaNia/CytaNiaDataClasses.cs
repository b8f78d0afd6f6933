/*
 * Json.NET data classes for the CytaNia server's JSON replies. Most classes map the server's
 * Italian field names to properties through JsonProperty, and most expose static FromJson or
 * ListFromJson factories that deserialize a whole reply with the shared Converter.Settings.
 * CytaNiaServerAdapter fetches each reply as a string, passes it to one of these factories and
 * reads the properties to build app elements. A few classes also format their own values for
 * display (addresses, date ranges) or sort themselves through nested comparers. The two beacon
 * classes pick a localized string by the app's current language code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppTurismo.Managers;
using AppTurismo.Model.SensorialProfile;
using Newtonsoft.Json;

namespace AppTurismo.ServerAdapters.CytaNia
{
    /// <summary>
    /// One town entry from the towns endpoint. GetTownsList turns each entry into a menu item whose
    /// id is 'comune_' plus Id. GetTown takes the first entry of a lookup by id.
    /// </summary>
    public class CytaNiaComuneExtraInfo
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("comune")]
        public string Comune { get; set; }

        [JsonProperty("immagini")]
        public List<string> Immagini { get; set; }

        /// <summary>
        /// Beacons, Ar and Vr are copied unchanged into the element's HasBeacon, HasAr and HasVr
        /// flags.
        /// </summary>
        [JsonProperty("beacons")]
        public bool Beacons { get; set; }

        [JsonProperty("ar")]
        public bool Ar { get; set; }

        [JsonProperty("vr")]
        public bool Vr { get; set; }

        /// <summary>
        /// The towns endpoint answers with a JSON array even for a single id, so GetTown also uses
        /// this list form and keeps the first element.
        /// </summary>
        public static List<CytaNiaComuneExtraInfo> ListFromJson(string json) =>
            JsonConvert.DeserializeObject<List<CytaNiaComuneExtraInfo>>(json, AppTurismo.ServerAdapters.CytaNia.Converter.Settings);
    }

    /// <summary>
    /// Remote additions to the home page: background images and a tutorial video URL. The adapter
    /// keeps one instance in m_appExtraConfig; it is filled by GetAppConfiguration and reused by
    /// GetHome.
    /// </summary>
    public class CytaNiaAppExtraConfig
    {
        [JsonProperty("homeBackgrounds")]
        public List<string> HomeBackgrounds { get; set; }

        /// <summary>
        /// Passed to GetVideoElement, so a URL ending in .mp4 becomes a playable VideoElement and
        /// any other URL becomes an ExternalVideoElement.
        /// </summary>
        [JsonProperty("tutorialUrl")]
        public string TutorialUrl { get; set; }
        
        public static CytaNiaAppExtraConfig FromJson(string json) => JsonConvert.DeserializeObject<CytaNiaAppExtraConfig>(json, AppTurismo.ServerAdapters.CytaNia.Converter.Settings);
    }

    public class CytaNiaItinerarioExtraInfo
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("titolo")]
        public string Titolo { get; set; }

        [JsonProperty("immagine")]
        public string Immagine { get; set; }

        public static List<CytaNiaItinerarioExtraInfo> ListFromJson(string json) =>
            JsonConvert.DeserializeObject<List<CytaNiaItinerarioExtraInfo>>(json, AppTurismo.ServerAdapters.CytaNia.Converter.Settings);
    }

    /// <summary>
    /// Splits a town's category ids into three groups. The adapter maps the keys 'luoghi',
    /// 'mangiare' and 'dormire' to these lists through GetPoiGroup, adds a town menu entry only for
    /// non-empty groups, and restricts the POI list to the chosen group's ids.
    /// </summary>
    public class CytaNiaPoiExtraCategorie
    {
        [JsonProperty("comune")]
        public string Comune { get; set; }

        /// <summary>
        /// Each list holds category ids that match CytaNiaCategoria.Id, not names. A null list
        /// passes through GetPoiGroup as null, and its callers treat it as empty.
        /// </summary>
        [JsonProperty("luoghi")]
        public List<string> Luoghi { get; set; }

        [JsonProperty("mangiare")]
        public List<string> Mangiare { get; set; }

        [JsonProperty("dormire")]
        public List<string> Dormire { get; set; }

        public static CytaNiaPoiExtraCategorie FromJson(string json) =>
            JsonConvert.DeserializeObject<CytaNiaPoiExtraCategorie>(json, AppTurismo.ServerAdapters.CytaNia.Converter.Settings);
    }

    /// <summary>
    /// Download and fallback links for the companion AR/VR app on each platform.
    /// GetAppConfiguration copies the four strings into MultimediaAppConfiguration as they are.
    /// </summary>
    public class CytaNiaMultimediaAppExtraInfo
    {
        [JsonProperty("ios")]
        public string Ios { get; set; }

        [JsonProperty("ios_fallback")]
        public string IosFallback { get; set; }

        [JsonProperty("android")]
        public string Android { get; set; }

        [JsonProperty("android_fallback")]
        public string AndroidFallback { get; set; }

        public static CytaNiaMultimediaAppExtraInfo FromJson(string json) =>
            JsonConvert.DeserializeObject<CytaNiaMultimediaAppExtraInfo>(json, AppTurismo.ServerAdapters.CytaNia.Converter.Settings);
    }

    /// <summary>
    /// Settings for the live shuttle map, read from the server and cached in m_shuttles. RootUri
    /// plus ApiPositions or ApiDevices gives the tracker URL. If that URL starts with 'http',
    /// GetJsonFromUrl uses it as is; otherwise it appends it to the server base. Username and
    /// Password are sent as Basic authentication.
    /// </summary>
    public class CytaNiaNavetteConfiguration
    {
        [JsonProperty("rootUri")]
        public string RootUri { get; set; }

        [JsonProperty("apiPositions")]
        public string ApiPositions { get; set; }

        [JsonProperty("apiDevices")]
        public string ApiDevices { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("updateDelay")]
        public int UpdateDelay { get; set; }

        /// <summary>
        /// Counted in seconds. GetTrackerPositions drops fixes older than now minus this value, and
        /// keeps every position when the value is zero or negative. For example, 300 keeps only
        /// fixes from the last five minutes.
        /// </summary>
        [JsonProperty("maxValidTimespan")]
        public int MaxValidTimespan { get; set; }

        [JsonProperty("maxRetries")]
        public int MaxRetries { get; set; }

        /// <summary>
        /// MapRadius and the center coordinates are copied unchanged into the LiveMapElement that
        /// GetShuttlesMap builds.
        /// </summary>
        [JsonProperty("mapRadius")]
        public long MapRadius { get; set; }

        [JsonProperty("mapCenterLatitude")]
        public double MapCenterLatitude { get; set; }

        [JsonProperty("mapCenterLongitude")]
        public double MapCenterLongitude { get; set; }

        public static CytaNiaNavetteConfiguration FromJson(string json) =>
            JsonConvert.DeserializeObject<CytaNiaNavetteConfiguration>(json, AppTurismo.ServerAdapters.CytaNia.Converter.Settings);
    }

    /// <summary>
    /// A POI category. GetPoisList keeps only the categories whose Id is in the town's group, uses
    /// Nome as both the filter label and the item subtitle, and uses Icona as the icon when a POI
    /// has no image.
    /// </summary>
    public class CytaNiaCategoria
    {
        [JsonProperty("_db")]
        public Db Db { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("nome")]
        public string Nome { get; set; }

        [JsonProperty("icona")]
        public string Icona { get; set; }

        [JsonProperty("tipologia")]
        public string Tipologia { get; set; }

        [JsonProperty("creatoDa")]
        public string CreatoDa { get; set; }

        [JsonProperty("dataInserimento")]
        public DateTimeOffset? DataInserimento { get; set; }

        [JsonProperty("dataModifica")]
        public DateTimeOffset? DataModifica { get; set; }

        [JsonProperty("modificatoDa")]
        public string ModificatoDa { get; set; }

        [JsonProperty("block")]
        public object Block { get; set; }

        public static List<CytaNiaCategoria> ListFromJson(string json) =>
            JsonConvert.DeserializeObject<List<CytaNiaCategoria>>(json, AppTurismo.ServerAdapters.CytaNia.Converter.Settings);
    }

    /// <summary>
    /// A point of interest as returned by the poi endpoints. GetPoisList reads it to build list
    /// items, and GetPoi reads it to build the full detail page.
    /// </summary>
    public class CytaNiaPoi
    {
        [JsonProperty("_db")]
        public Db Db { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Coordinates arrive as strings. The adapter parses CoX as latitude and CoY as longitude
        /// with the invariant culture, so '40.5' parses but '40,5' yields no coordinate.
        /// </summary>
        [JsonProperty("co_x")]
        public string CoX { get; set; }

        [JsonProperty("co_y")]
        public string CoY { get; set; }

        [JsonProperty("categoria")]
        public string Categoria { get; set; }

        [JsonProperty("parametri")]
        public List<object> Parametri { get; set; }

        [JsonProperty("nome")]
        public string Nome { get; set; }

        [JsonProperty("preview")]
        public string Preview { get; set; }

        [JsonProperty("img_preview")]
        public object ImgPreview { get; set; }

        [JsonProperty("testo")]
        public string Testo { get; set; }

        [JsonProperty("img")]
        public string Img { get; set; }

        /// <summary>
        /// Kept as object because its JSON shape is not fixed. GetGallery uses it only when it
        /// arrives as a JSON array, and then takes only that array's string entries as image URLs.
        /// </summary>
        [JsonProperty("galleria")]
        public object Galleria { get; set; }

        [JsonProperty("video")]
        public string Video { get; set; }

        [JsonProperty("via")]
        public string Via { get; set; }

        [JsonProperty("ncivico")]
        public string Ncivico { get; set; }

        [JsonProperty("citta")]
        public string Citta { get; set; }

        [JsonProperty("cap")]
        public string Cap { get; set; }

        [JsonProperty("provincia")]
        public string Provincia { get; set; }

        [JsonProperty("nazione")]
        public string Nazione { get; set; }

        [JsonProperty("telefono")]
        public string Telefono { get; set; }

        [JsonProperty("fax")]
        public string Fax { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("sitoweb")]
        public string Sitoweb { get; set; }

        [JsonProperty("urlAR")]
        public string UrlAr { get; set; }

        [JsonProperty("urlVR")]
        public string UrlVr { get; set; }

        /// <summary>
        /// A POI whose tags include the exact value 'profili' is marked as having a sensorial
        /// profile, in both the list and the detail.
        /// </summary>
        [JsonProperty("tags")]
        public List<string> Tags { get; set; }

        /// <summary>
        /// Extra label and value pairs. GetPoi shows each pair as one info row titled 'key:', and
        /// AddInfo skips pairs whose value is blank.
        /// </summary>
        [JsonProperty("altro")]
        public Dictionary<string, string> Altro { get; set; }

        [JsonProperty("creatoDa")]
        public string CreatoDa { get; set; }

        [JsonProperty("dataInserimento")]
        public DateTimeOffset? DataInserimento { get; set; }

        [JsonProperty("dataModifica")]
        public DateTimeOffset? DataModifica { get; set; }

        [JsonProperty("modificatoDa")]
        public string ModificatoDa { get; set; }

        [JsonProperty("block")]
        public object Block { get; set; }

        /// <summary>
        /// Builds a one- or two-line address: the street, then a space and the house number if
        /// there is one, a line break, and then the city. Trim removes the trailing line break when
        /// there is no city, so Via 'Via Roma', Ncivico '3' and Citta null give 'Via Roma 3'. The
        /// house number is ignored when the street is empty. The return type is object, so GetPoi
        /// reads it with 'as string'.
        /// </summary>
        internal object GetFullPlaceString()
        {
            string result = "";
            if (!String.IsNullOrEmpty(Via))
            {
                result += Via;
                if (!string.IsNullOrEmpty(Ncivico))
                {
                    result += " " + Ncivico;
                }
                result += "\n";
            }
            if (!string.IsNullOrEmpty(Citta))
            {
                result += Citta;
            }

            return result.Trim();
        }

        /// <summary>
        /// Orders POIs by Nome with string.CompareTo, which compares by the current culture.
        /// GetPoisList uses it to sort the POIs before building list items.
        /// </summary>
        public class CytaNiaPoiNameComparer : IComparer<CytaNiaPoi>
        {
            public int Compare(CytaNiaPoi x, CytaNiaPoi y)
            {
                return x.Nome.CompareTo(y.Nome);
            }
        }

        public static List<CytaNiaPoi> ListFromJson(string json) =>
            JsonConvert.DeserializeObject<List<CytaNiaPoi>>(json, AppTurismo.ServerAdapters.CytaNia.Converter.Settings);

        public static CytaNiaPoi FromJson(string json) =>
            JsonConvert.DeserializeObject<CytaNiaPoi>(json, AppTurismo.ServerAdapters.CytaNia.Converter.Settings);
    }

    /// <summary>
    /// An itinerary header. Its stops arrive separately as CytaNiaPoiItinerario records from the
    /// itinerary's /poi endpoint.
    /// </summary>
    public class CytaNiaItinerario
    {
        [JsonProperty("_db")]
        public Db Db { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("titolo")]
        public string Titolo { get; set; }

        [JsonProperty("sottotitolo")]
        public string Sottotitolo { get; set; }

        [JsonProperty("categoria")]
        public string Categoria { get; set; }

        [JsonProperty("descrizione")]
        public string Descrizione { get; set; }

        [JsonProperty("foto")]
        public string Foto { get; set; }

        [JsonProperty("tags")]
        public List<string> Tags { get; set; }

        [JsonProperty("creatoDa")]
        public string CreatoDa { get; set; }

        [JsonProperty("dataCreazione")]
        public DateTimeOffset? DataCreazione { get; set; }

        [JsonProperty("block")]
        public object Block { get; set; }

        /// <summary>
        /// Sorts itineraries by Titolo for GetItinerariesList.
        /// </summary>
        internal class CytaNiaItinerarioComparer : IComparer<CytaNiaItinerario>
        {
            public int Compare(CytaNiaItinerario x, CytaNiaItinerario y)
            {
                return x.Titolo.CompareTo(y.Titolo);
            }
        }

        public static List<CytaNiaItinerario> ListFromJson(string json) =>
            JsonConvert.DeserializeObject<List<CytaNiaItinerario>>(json, AppTurismo.ServerAdapters.CytaNia.Converter.Settings);

        public static CytaNiaItinerario FromJson(string json) =>
            JsonConvert.DeserializeObject<CytaNiaItinerario>(json, AppTurismo.ServerAdapters.CytaNia.Converter.Settings);
    }

    /// <summary>
    /// One stop of an itinerary. Its Id, with the 'tappa_' prefix, becomes an element id that
    /// GetStop later fetches on its own from the stops endpoint.
    /// </summary>
    public class CytaNiaPoiItinerario
    {
        [JsonProperty("_db")]
        public Db Db { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("descrizione")]
        public string Descrizione { get; set; }

        [JsonProperty("indirizzo")]
        public string Indirizzo { get; set; }

        [JsonProperty("co_x")]
        public string CoX { get; set; }

        [JsonProperty("co_y")]
        public string CoY { get; set; }

        [JsonProperty("itinerario")]
        public string Itinerario { get; set; }

        public static List<CytaNiaPoiItinerario> ListFromJson(string json) =>
            JsonConvert.DeserializeObject<List<CytaNiaPoiItinerario>>(json, AppTurismo.ServerAdapters.CytaNia.Converter.Settings);

        public static CytaNiaPoiItinerario FromJson(string json) =>
            JsonConvert.DeserializeObject<CytaNiaPoiItinerario>(json, AppTurismo.ServerAdapters.CytaNia.Converter.Settings);
    }

    /// <summary>
    /// An event. The calendar dates (DataDa/DataA) and the times of day (OraDa/OraA) arrive as
    /// separate pairs of nullable DateTimeOffset values, and the helpers below turn them into
    /// display strings.
    /// </summary>
    public class CytaNiaEvento
    {
        [JsonProperty("_db")]
        public Db Db { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("gestore")]
        public string Gestore { get; set; }

        [JsonProperty("titolo")]
        public string Titolo { get; set; }

        /// <summary>
        /// Kept as object. GetEvent shows it through ToString, and a missing value gives no
        /// subtitle.
        /// </summary>
        [JsonProperty("sottotitolo")]
        public object Sottotitolo { get; set; }

        [JsonProperty("dataDa")]
        public DateTimeOffset? DataDa { get; set; }

        [JsonProperty("dataA")]
        public DateTimeOffset? DataA { get; set; }

        [JsonProperty("oraDa")]
        public DateTimeOffset? OraDa { get; set; }

        [JsonProperty("oraA")]
        public DateTimeOffset? OraA { get; set; }

        [JsonProperty("luogo")]
        public string Luogo { get; set; }

        [JsonProperty("indirizzo")]
        public string Indirizzo { get; set; }

        [JsonProperty("comune")]
        public string Comune { get; set; }

        [JsonProperty("co_x")]
        public string CoX { get; set; }

        [JsonProperty("co_y")]
        public string CoY { get; set; }

        [JsonProperty("sommario")]
        public string Sommario { get; set; }

        [JsonProperty("img_sommario")]
        public string ImgSommario { get; set; }

        [JsonProperty("testo")]
        public string Testo { get; set; }

        [JsonProperty("img")]
        public string Img { get; set; }

        [JsonProperty("desc_img")]
        public string DescImg { get; set; }

        [JsonProperty("galleria")]
        public object Galleria { get; set; }

        [JsonProperty("tags")]
        public List<string> Tags { get; set; }

        /// <summary>
        /// A string flag. GetEvent treats only the exact value '1' as bookable, and only when
        /// UrlPrenotazione is also set.
        /// </summary>
        [JsonProperty("prenotabile")]
        public string Prenotabile { get; set; }

        [JsonProperty("urlprenotazione")]
        public string UrlPrenotazione { get; set; }

        /// <summary>
        /// GetEvent parses this as an int, and text that is not a number gives 0 available places.
        /// </summary>
        [JsonProperty("postidispo")]
        public string PostiDisponibili { get; set; }

        [JsonProperty("dataInserimento")]
        public DateTimeOffset? DataInserimento { get; set; }

        [JsonProperty("dataModifica")]
        public DateTimeOffset? DataModifica { get; set; }

        [JsonProperty("creatoDa")]
        public string CreatoDa { get; set; }

        [JsonProperty("modificatoDa")]
        public string ModificatoDa { get; set; }

        [JsonProperty("block")]
        public object Block { get; set; }

        /// <summary>
        /// Returns the start date in the dd/MM/yy pattern, followed by ' - ' and the end date only
        /// when the end is strictly later. An event whose end equals its start shows only the
        /// start. Without a start the result is empty even if an end exists. In .NET custom
        /// formats, '/' becomes the current culture's date separator.
        /// </summary>
        internal string GetShortDateString()
        {
            String dateString = "";
            if (DataDa != null)
            {
                dateString += ((DateTimeOffset)DataDa).ToString("dd/MM/yy");
                if (DataA != null)
                {
                    if (DataA > DataDa)
                    {
                        dateString += " - " + ((DateTimeOffset)DataA).ToString("dd/MM/yy");
                    }
                }
            }
            return dateString;
        }

        /// <summary>
        /// Puts the place name on the first line and the town on the second. Trim removes stray
        /// line breaks, so if either value is missing the result is a single line.
        /// </summary>
        internal object GetFullPlaceString()
        {
            string result = "";
            if (Luogo != null)
            {
                result += Luogo + "\n";
            }
            if (Comune != null)
            {
                result += Comune;
            }

            return result.Trim();
        }

        /// <summary>
        /// Builds two lines: long dates on the first and times of day on the second. The end date
        /// is added only when it differs from the start date, and the end time only when it differs
        /// from the start time. Day and month names follow the current culture. With only OraDa
        /// set, Trim removes the leading line break and the result is just the HH:mm time.
        /// </summary>
        internal object GetFullTimeString()
        {
            string result = "";
            if (DataDa != null)
            {
                result += ((DateTimeOffset)DataDa).ToString("dddd d MMMM yyyy") + " ";
            }
            if (DataA != null && DataA != DataDa)
            {
                result += " - " + ((DateTimeOffset)DataA).ToString("dddd d MMMM yyyy");
            }
            result += "\n";
            if (OraDa != null)
            {
                result += ((DateTimeOffset)OraDa).ToString("HH:mm") + " ";
            }
            if (OraA != null && OraA != OraDa)
            {
                result += " - " + ((DateTimeOffset)OraA).ToString("HH:mm");
            }

            return result.Trim();
        }

        /// <summary>
        /// Sorts events by start date, earliest first. Events without DataDa go after every dated
        /// event, and two undated events compare as equal.
        /// </summary>
        public class CytaNiaEventoDateComparer : IComparer<CytaNiaEvento>
        {
            public int Compare(CytaNiaEvento x, CytaNiaEvento y)
            {
                if (x.DataDa != null)
                {
                    if (y.DataDa != null)
                    {
                        return ((DateTimeOffset)x.DataDa).CompareTo(((DateTimeOffset)y.DataDa));
                    }
                    else
                    {
                        return -1;
                    }
                }
                else
                    return y.DataDa != null ? 1 : 0;
            }
        }

        public static List<CytaNiaEvento> ListFromJson(string json) =>
            JsonConvert.DeserializeObject<List<CytaNiaEvento>>(json, AppTurismo.ServerAdapters.CytaNia.Converter.Settings);

        public static CytaNiaEvento FromJson(string json) =>
            JsonConvert.DeserializeObject<CytaNiaEvento> (json, AppTurismo.ServerAdapters.CytaNia.Converter.Settings);
    }

    /// <summary>
    /// Content shown when a beacon is reached. The title and description come as dictionaries keyed
    /// by language code, and GetBeaconContent builds a detail page from them.
    /// </summary>
    public class CytaNiaBeaconContent
    {
        [JsonProperty("titolo")]
        public Dictionary<string, string> Titolo { get; set; }

        public string GetLocalizedTitolo()
        {
            return GetLocalizedString(Titolo);
        }

        [JsonProperty("descrizione")]
        public Dictionary<string, string> Descrizione { get; set; }

        public string GetLocalizedDescrizione()
        {
            return GetLocalizedString(Descrizione);
        }

        /// <summary>
        /// Lista di URL di immagini da mostrare all'utente su schermo
        /// </summary>
        [JsonProperty("immagini")]
        public List<string> Immagini { get; set; }

        /// <summary>
        /// Lista di punti di interesse trovati avvicinandosi al beacon
        /// </summary>
        [JsonProperty("poi")]
        public List<CytaNiaBeaconPoi> Poi { get; set; }

        /// <summary>
        /// Returns the entry for the app's current two-letter language code. If there is none, it
        /// returns the first value the dictionary enumerates, and for a null or empty dictionary it
        /// returns an empty string. For example, {'it': 'Chiesa', 'en': 'Church'} with the current
        /// code 'en' gives 'Church', while the code 'de' falls back to the first value.
        /// </summary>
        private static string GetLocalizedString(Dictionary<string, string> stringDict)
        {
            if (stringDict != null && stringDict.Count > 0)
            {
                if (stringDict.ContainsKey(AppManager.CurrentIso2LanguageCode))
                {
                    return stringDict[AppManager.CurrentIso2LanguageCode];
                }
                return stringDict.Values.First();
            }
            return string.Empty;
        }

        public static CytaNiaBeaconContent FromJson(string json) =>
            JsonConvert.DeserializeObject<CytaNiaBeaconContent>(json, AppTurismo.ServerAdapters.CytaNia.Converter.Settings);
    }

    /// <summary>
    /// A POI linked to a beacon. GetBeaconContent adds its image and localized name as one gallery
    /// item. Immagine is object, so only a string value survives the 'as string' cast there; any
    /// other value gives a null image.
    /// </summary>
    public class CytaNiaBeaconPoi
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("nome")]
        public Dictionary<string, string> Nome { get; set; }

        public string GetLocalizedNome()
        {
            return GetLocalizedString(Nome);
        }

        [JsonProperty("immagine")]
        public object Immagine { get; set; }

        /// <summary>
        /// Same lookup as CytaNiaBeaconContent.GetLocalizedString: the current language first, then
        /// the first value, then an empty string.
        /// </summary>
        private static string GetLocalizedString(Dictionary<string, string> stringDict)
        {
            if (stringDict != null && stringDict.Count > 0)
            {
                if (stringDict.ContainsKey(AppManager.CurrentIso2LanguageCode))
                {
                    return stringDict[AppManager.CurrentIso2LanguageCode];
                }
                return stringDict.Values.First();
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Wraps the beacon list found under the 'elenco' key. GetAppConfiguration turns each entry of
    /// that list into a BeaconDefinition.
    /// </summary>
    public class CytaNiaElencoBeacons
    {
        [JsonProperty("elenco")]
        public List<ElencoBeacons> Elenco { get; set; }

        public static CytaNiaElencoBeacons FromJson(string json)
          => JsonConvert.DeserializeObject<CytaNiaElencoBeacons>(json, AppTurismo.ServerAdapters.CytaNia.Converter.Settings);
    }

    /// <summary>
    /// Major and minor arrive as strings, and GetAppConfiguration skips any entry where either one
    /// is not an integer. ContentId becomes the 'beacon' element that opens when the beacon is
    /// detected.
    /// </summary>
    public class ElencoBeacons
    {
        [JsonProperty("uuid")]
        public string Uuid { get; set; }

        [JsonProperty("major")]
        public string Major { get; set; }

        [JsonProperty("minor")]
        public string Minor { get; set; }

        [JsonProperty("content_id")]
        public string ContentId { get; set; }
    }

    public class Db
    {
        [JsonProperty("link")]
        public object Link { get; set; }

        [JsonProperty("dbms")]
        public string Dbms { get; set; }
    }

    /// <summary>
    /// A plain array of town names. GetEventsList adds each name as a town filter option, and
    /// events match those options through their Comune text.
    /// </summary>
    public class CytaNiaListaComuni
    {
        public static List<string> FromJson(string json) =>
            JsonConvert.DeserializeObject<List<string>>(json, AppTurismo.ServerAdapters.CytaNia.Converter.Settings);
    }

    public class CytaNiaListaMultimedia
    {
        public static List<string> FromJson(string json) =>
            JsonConvert.DeserializeObject<List<string>>(json, AppTurismo.ServerAdapters.CytaNia.Converter.Settings);
    }

    /// <summary>
    /// One level of a product's sensorial profile tree. The levels arrive as a flat list linked by
    /// ParentId, and GetSensorialProfile builds the tree from them.
    /// </summary>
    public class CytaNiaSensorialProfile
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("parentId")]
        public string ParentId { get; set; }

        [JsonProperty("nome")]
        public string Nome { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("level")]
        public string Level { get; set; }

        /// <summary>
        /// Unlike the other factories, this one deserializes with Json.NET's default settings
        /// rather than Converter.Settings.
        /// </summary>
        public static List<CytaNiaSensorialProfile> ListFromJson(string json) =>
            JsonConvert.DeserializeObject<List<CytaNiaSensorialProfile>>(json);

        /// <summary>
        /// Copies only the id, name and description; Level is not carried over. nextLevel starts as
        /// null, so GetSensorialProfile replaces it with an empty list and sets the parent link
        /// itself.
        /// </summary>
        public SensorialProfileLevel ToSensorialProfileLevel()
        {
            return new SensorialProfileLevel
            {
                id = Id,
                name = Nome,
                description = Description,
                nextLevel = null
            };
        }
    }
}
