/*
 * Turns CytaNia element ids into app elements for IServerAdapter. GetElement splits an id such as
 * 'poi_42' at its first underscore, switches on the element type and calls a builder that fetches
 * JSON, deserializes it with the CytaNia data classes and fills a list, menu, detail, map or
 * live-map element. Unrecognized ids, the home page's base layout, images and thumbnails come from
 * an embedded-resources adapter rooted at 'cytania'. Requests carry the language set by SetLocale;
 * the app extra config and the shuttle configuration are cached on the instance. In GetElement a
 * 401 or 404 becomes Unavailable and other failures Error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using AppTurismo.Interfaces;
using AppTurismo.Model;
using AppTurismo.Model.AspectDefinitions;
using AppTurismo.Model.Elements;
using AppTurismo.Model.SensorialProfile;
using AppTurismo.ServerAdapters.CytaNia;
using AppTurismo.ServerAdapters.GpsTrackers;
using AppTurismo.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Color = Xamarin.Forms.Color;

namespace AppTurismo.ServerAdapters
{
    /// <summary>
    /// Adapter del back end CytaNia: configurazione ed elementi statici dalle risorse "cytania",
    /// comuni, luoghi, eventi, itinerari, navette, beacon e profili sensoriali dal server
    /// </summary>
    public class CytaNiaServerAdapter : IServerAdapter
    {
        #region Options

        #region IDs

        /// <summary>
        /// Parts of element ids. GetElement matches the list ids exactly. Each PREFIX_ value is
        /// prepended to a server id when an element is built, and removed again by splitting at the
        /// first underscore, so 'evento_' plus '17' comes back as GetEvent('17'). Server ids may
        /// contain underscores, because only the first underscore splits.
        /// </summary>
        const string ID_LIST_TOWNS = "comuni";
        const string ID_LIST_EVENTS = "eventi";
        const string ID_LIST_ITINERARIES = "itinerari";
        const string ID_LIVEMAP_SHUTTLES = "navette";
        const string PREFIX_TOWN = "comune_";
        const string PREFIX_POI = "poi_";
        const string PREFIX_EVENT = "evento_";
        const string PREFIX_ITINERARY = "itinerario_";
        const string PREFIX_STOP = "tappa_";
        /// <summary>
        /// A POI tag with exactly this value turns on HasSensorialProfile.
        /// </summary>
        const string TAG_SENSORIAL_PROFILE = "profili";
        /// <summary>
        /// Each ListElementFilter and the AddFilterMatch calls on its items must use the same
        /// filter id for items to match the filter.
        /// </summary>
        const string FILTER_ID_CATEGORY = "categoria";
        const string FILTER_ID_TOWN = "comune";
        const string FILTER_ID_TAG = "tag";
        const string ICON_SHUTTLE = "pin_navetta.png";

        // POI groups of a town (CytaNiaPoiExtraCategorie) and their titles
        readonly Dictionary<string, string> m_poiGroups = new Dictionary<string, string>()
        {
            { "luoghi", "LUOGHI DA VISITARE" },
            { "mangiare", "DOVE MANGIARE" },
            { "dormire", "DOVE DORMIRE" }
        };

        #endregion

        #region Titles

        const string TITLE_TOWNS = "I COMUNI";
        const string TITLE_EVENTS = "GLI EVENTI";
        const string TITLE_ITINERARIES = "GLI ITINERARI";
        const string TITLE_SHUTTLES = "LE NAVETTE";
        const string TITLE_SENSORIAL_PROFILE = "PROFILO SENSORIALE";

        #endregion

        #region Colors

        /// <summary>
        /// Background colors for each section. GetAspect passes them to Color.FromHex and sets
        /// white as the primary color.
        /// </summary>
        const string COLOR_TOWNS = "#03A1C4";
        const string COLOR_PLACES = "#9BC325";
        const string COLOR_EVENTS = "#CD2682";
        const string COLOR_ITINERARIES = "#FAB900";
        const string COLOR_SHUTTLES = "#ED1C24";

        #endregion

        #region Server

        const string SERVER_API_BASE_URL = "https://api.cytania.example/v1/";
        /// <summary>
        /// Name of the environment variable read by the constructor. When it is unset or blank,
        /// SERVER_API_BASE_URL is used.
        /// </summary>
        const string SERVER_URL_SETTING = "CYTANIA_SERVER_URL";
        /// <summary>
        /// Relative paths appended to m_serverUrl. Several detail calls add '/' and an escaped id,
        /// and GetSensorialProfile appends SERVER_API_CORRECT_PROFILES to the profile path.
        /// </summary>
        const string SERVER_API_APP_CONFIG = "appconfig";
        const string SERVER_API_MULTIMEDIA = "multimedia";
        const string SERVER_API_BEACONS = "beacon";
        const string SERVER_API_TOWNS = "comuni";
        const string SERVER_API_TOWN_NAMES = "comuni/nomi";
        const string SERVER_API_CATEGORIES = "categorie";
        const string SERVER_API_TOWN_CATEGORIES = "poi/categorie";
        const string SERVER_API_POIS = "poi";
        const string SERVER_API_EVENTS = "eventi";
        const string SERVER_API_ITINERARIES = "itinerari";
        const string SERVER_API_STOPS = "tappe";
        const string SERVER_API_SHUTTLES = "navette";
        const string SERVER_API_PROFILES = "profili";
        const string SERVER_API_CORRECT_PROFILES = "corretti";
        const string SERVER_API_SEND_RATING = "rating";
        const string SERVER_API_SEND_PROFILE = "profilo";
        const string RESOURCES_ROOT_FOLDER = "cytania";

        #endregion

        /// <summary>
        /// One HttpClient shared by every adapter instance. Each request times out after 15
        /// seconds, and the timeout surfaces as an exception that the public entry points catch.
        /// </summary>
        static readonly HttpClient m_client = new HttpClient() { Timeout = TimeSpan.FromSeconds(15) };
        /// <summary>
        /// Always ends with '/', so relative API paths can be appended directly.
        /// </summary>
        readonly string m_serverUrl;
        readonly EmbeddedResourcesServerAdapter m_embedded = new EmbeddedResourcesServerAdapter() { RootFolder = RESOURCES_ROOT_FOLDER };
        /// <summary>
        /// Sent as Accept-Language on every request. It stays 'it' until SetLocale receives a
        /// non-blank code.
        /// </summary>
        string m_language = "it";

        // Caching
        CytaNiaAppExtraConfig m_appExtraConfig;
        /// <summary>
        /// GetShuttlesMap clears this cache before reading it, so each opening of the live map
        /// reloads the config, while GetTrackerPositions reuses whatever is cached.
        /// m_appExtraConfig above is filled by GetAppConfiguration, or lazily by GetHome.
        /// </summary>
        CytaNiaNavetteConfiguration m_shuttles;

        #endregion

        /// <summary>
        /// Normalizes the configured URL, so 'host/api' and 'host/api//' both become 'host/api/'.
        /// </summary>
        public CytaNiaServerAdapter()
        {
            string url = Environment.GetEnvironmentVariable(SERVER_URL_SETTING);
            m_serverUrl = string.IsNullOrWhiteSpace(url) ? SERVER_API_BASE_URL : url.TrimEnd('/') + "/";
        }

        // Protocol-safe Request functions
        #region Networking methods

        private async Task<string> GetJsonFromUrl(string api, string user = null, string password = null)
        {
            // A URL starting with 'http', such as a tracker URL built from the shuttle config, is
            // used as given; any other path is relative to m_serverUrl.
            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, api.StartsWith("http") ? api : m_serverUrl + api))
            {
                // Adds Basic authentication only when a user is given. A null password becomes
                // 'user:', because string concatenation treats null as empty.
                if (user != null)
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
                // The result is awaited inside the using block, so the request is disposed only
                // after the response has been read.
                return await SendRequest(request, true);
            }
        }

        /// <summary>
        /// Adds the current language, sends the request and returns the body text. With
        /// throwOnError set, a 401 or 404 throws FileNotFoundException, which GetElement reports as
        /// Unavailable, and any other failure status throws HttpRequestException, which it reports
        /// as Error. Without the flag, error bodies are returned like successful ones; PostToServer
        /// passes false and parses whatever body arrives.
        /// </summary>
        private async Task<string> SendRequest(HttpRequestMessage request, bool throwOnError)
        {
            request.Headers.AcceptLanguage.ParseAdd(m_language);
            using (HttpResponseMessage response = await m_client.SendAsync(request))
            {
                if (throwOnError && !response.IsSuccessStatusCode)
                {
                    switch (response.StatusCode)
                    {
                        case System.Net.HttpStatusCode.Unauthorized:
                        case System.Net.HttpStatusCode.NotFound:
                            throw new FileNotFoundException(request.RequestUri.ToString());
                        default:
                            throw new HttpRequestException(response.StatusCode + ": " + response.ReasonPhrase);
                    }
                }
                return await response.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// Serializes data as a JSON body and parses the reply into a CytaNiaResult. A null parse
        /// becomes a new default CytaNiaResult. Any exception thrown inside, including a timeout,
        /// becomes an Error result carrying its message instead of propagating.
        /// </summary>
        private async Task<CytaNiaResult> PostToServer(string api, object data)
        {
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, m_serverUrl + api))
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
                    return CytaNiaResult.FromJson(await SendRequest(request, false)) ?? new CytaNiaResult();
                }
            }
            catch (Exception e)
            {
                return new CytaNiaResult(CytaNiaResult.ResultStatus.Error, e.Message);
            }
        }

        /// <summary>
        /// Builds 'api?name=value', escaping the value and sending null as an empty value. For
        /// example, ('poi/categorie', 'comune', 'San Vito') gives
        /// 'poi/categorie?comune=San%20Vito'. It adds only one parameter; GetPoisList appends its
        /// second one with '&amp;'.
        /// </summary>
        private static string Query(string api, string name, string value)
        {
            return api + "?" + name + "=" + Uri.EscapeDataString(value ?? "");
        }

        #endregion

        #region Element building helpers

        private static BaseAspect GetAspect(string hex)
        {
            return new BaseAspect() { BackgroundColor = Color.FromHex(hex), PrimaryColor = Color.White };
        }

        /// <summary>
        /// Returns null for null, empty or unparseable text instead of throwing. Because of the
        /// invariant culture, the decimal separator must be a dot.
        /// </summary>
        private static double? ParseCoordinate(string value)
        {
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double result) ? result : (double?)null;
        }

        private static ElementId GetExternalId(string url)
        {
            // A blank URL gives no id, which leaves that AR or VR entry of the detail unset.
            return string.IsNullOrWhiteSpace(url) ? null : new ElementId("external", url);
        }

        /// <summary>
        /// Chooses only by the URL's ending: 'clip.MP4' plays as a VideoElement, while a page URL
        /// or 'clip.mp4?x=1' becomes an ExternalVideoElement. url must not be null; both callers
        /// skip blank URLs before calling.
        /// </summary>
        private static BaseElement GetVideoElement(string id, string title, string url)
        {
            if (url.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase))
                return new VideoElement() { Id = new ElementId("video", id), Title = title, Source = url };
            return new ExternalVideoElement() { Id = new ElementId("externalvideo", id), Title = title, Source = url };
        }

        // galleria: array of image urls
        private static List<ElementGalleryItem> GetGallery(string mainImage, string mainCaption, object gallery)
        {
            // The main image comes first, with its caption, followed by every string entry of the
            // gallery array in order. A gallery that is not an array is ignored, as are non-string
            // entries. The result may be empty but is never null.
            List<ElementGalleryItem> result = new List<ElementGalleryItem>();
            if (!string.IsNullOrEmpty(mainImage))
                result.Add(new ElementGalleryItem(mainImage, mainCaption));
            if (gallery is JArray images)
                result.AddRange(images.Where(img => img.Type == JTokenType.String).Select(img => new ElementGalleryItem((string)img)));
            return result;
        }

        /// <summary>
        /// Skips blank values, so the detail page shows only rows that have content.
        /// </summary>
        private static void AddInfo(DetailElement detail, string title, string text, ElementInfoItem.ElementInfoItemType type = ElementInfoItem.ElementInfoItemType.Text)
        {
            if (!string.IsNullOrWhiteSpace(text))
                detail.Infos.Add(new ElementInfoItem(title, text, type));
        }

        /// <summary>
        /// Maps a group key to its list of category ids. An unknown key returns null, and so does a
        /// group that is null in the reply. The keys must match those of m_poiGroups.
        /// </summary>
        private static List<string> GetPoiGroup(CytaNiaPoiExtraCategorie categories, string group)
        {
            switch (group)
            {
                case "luoghi": return categories.Luoghi;
                case "mangiare": return categories.Mangiare;
                case "dormire": return categories.Dormire;
            }
            return null;
        }

        #endregion

        #region Lists

        /// <summary>
        /// Lists every town from the server, sorted by name. Each town becomes a menu item whose id
        /// 'comune_&lt;id&gt;' opens GetTown.
        /// </summary>
        private async Task<ServerResponse> GetTownsList()
        {
            List<CytaNiaComuneExtraInfo> towns = CytaNiaComuneExtraInfo.ListFromJson(await GetJsonFromUrl(SERVER_API_TOWNS));

            ListElement listTowns = new ListElement
            {
                Id = new ElementId("list", ID_LIST_TOWNS),
                Title = TITLE_TOWNS,
                Aspect = GetAspect(COLOR_TOWNS),
                ChildElements = new List<BaseElement>()
            };

            foreach (CytaNiaComuneExtraInfo town in towns.OrderBy(town => town.Comune))
            {
                listTowns.ChildElements.Add(new BaseElement()
                {
                    Id = new ElementId("menu", PREFIX_TOWN + town.Id),
                    Title = town.Comune,
                    Icon = town.Immagini?.FirstOrDefault(),
                    HasBeacon = town.Beacons,
                    HasAr = town.Ar,
                    HasVr = town.Vr,
                    Aspect = GetAspect(COLOR_TOWNS)
                });
            }
            return new ServerResponse(listTowns);
        }

        /// <summary>
        /// Makes up to three requests: the town's category ids for the group, all categories
        /// (keeping only those in the group), and the town's POIs in those categories, sorted by
        /// name. The last request is skipped when the group is empty, which gives an empty list.
        /// For example, group 'mangiare' with ids ['3','7'] requests
        /// 'poi?comune=&lt;town&gt;&amp;categoria=3%2C7'.
        /// </summary>
        private async Task<ServerResponse> GetPoisList(string group, string townId)
        {
            // Categories of the group in the town, then the town's POIs in them
            CytaNiaPoiExtraCategorie townCategories = CytaNiaPoiExtraCategorie.FromJson(await GetJsonFromUrl(Query(SERVER_API_TOWN_CATEGORIES, "comune", townId)));
            // A null group becomes an empty list, so the Contains filter and the Count check below
            // still work.
            List<string> categoryIds = GetPoiGroup(townCategories, group) ?? new List<string>();
            List<CytaNiaCategoria> categories = CytaNiaCategoria.ListFromJson(await GetJsonFromUrl(SERVER_API_CATEGORIES))
                .Where(category => categoryIds.Contains(category.Id)).ToList();
            List<CytaNiaPoi> pois = new List<CytaNiaPoi>();
            if (categoryIds.Count > 0)
                pois = CytaNiaPoi.ListFromJson(await GetJsonFromUrl(Query(SERVER_API_POIS, "comune", townId) + "&categoria=" + Uri.EscapeDataString(string.Join(",", categoryIds))));
            // List.Sort is unstable, so POIs with equal names may end up in any order.
            pois.Sort(new CytaNiaPoi.CytaNiaPoiNameComparer());

            // The id '<group>_<townId>' matches the entries GetTown creates, and GetElement splits
            // it back into its group and town.
            ListElement listPois = new ListElement
            {
                Id = new ElementId("list", group + "_" + townId),
                Title = m_poiGroups[group],
                Aspect = GetAspect(COLOR_PLACES),
                ChildElements = new List<BaseElement>()
            };

            // The options are all of the group's categories, including those that no fetched POI
            // uses.
            ListElementFilter categoryFilter = new ListElementFilter(FILTER_ID_CATEGORY, "CATEGORIA", "Seleziona la categoria", ListElementFilter.FilterDisplayType.Checkboxes);
            foreach (CytaNiaCategoria category in categories)
            {
                categoryFilter.AddOption(category.Id, category.Nome);
            }
            listPois.AddFilter(categoryFilter);

            foreach (CytaNiaPoi poi in pois)
            {
                // A POI whose category is not among the fetched ones gets no subtitle and no
                // fallback icon.
                CytaNiaCategoria category = categories.Find(c => c.Id == poi.Categoria);
                BaseElement poiItem = new BaseElement()
                {
                    Id = new ElementId("detailgallery", PREFIX_POI + poi.Id),
                    Title = poi.Nome,
                    Subtitle = category?.Nome,
                    Icon = poi.Img ?? category?.Icona,
                    Latitude = ParseCoordinate(poi.CoX),
                    Longitude = ParseCoordinate(poi.CoY),
                    HasAr = !string.IsNullOrWhiteSpace(poi.UrlAr),
                    HasVr = !string.IsNullOrWhiteSpace(poi.UrlVr),
                    HasSensorialProfile = poi.Tags != null && poi.Tags.Contains(TAG_SENSORIAL_PROFILE),
                    Aspect = GetAspect(COLOR_PLACES)
                };
                // Each POI matches the category filter through its single category id.
                poiItem.AddFilterMatch(FILTER_ID_CATEGORY, poi.Categoria);
                listPois.ChildElements.Add(poiItem);
            }
            return new ServerResponse(listPois);
        }

        /// <summary>
        /// Lists all events sorted by start date, with undated events last, and adds two filters.
        /// The town filter is built from the server's list of town names. The kind filter is built
        /// from the tags found on the events themselves.
        /// </summary>
        private async Task<ServerResponse> GetEventsList()
        {
            List<CytaNiaEvento> events = CytaNiaEvento.ListFromJson(await GetJsonFromUrl(SERVER_API_EVENTS));
            events.Sort(new CytaNiaEvento.CytaNiaEventoDateComparer());

            ListElement listEvents = new ListElement
            {
                Id = new ElementId("list", ID_LIST_EVENTS),
                Title = TITLE_EVENTS,
                Aspect = GetAspect(COLOR_EVENTS),
                ChildElements = new List<BaseElement>()
            };

            // town filter
            ListElementFilter townFilter = new ListElementFilter(FILTER_ID_TOWN, "COMUNE", "Seleziona il comune", ListElementFilter.FilterDisplayType.Checkboxes, true);
            // Town options come from a separate request, so towns without events still appear.
            // Events match through their Comune text, so its spelling must agree with the town
            // names.
            foreach (string town in CytaNiaListaComuni.FromJson(await GetJsonFromUrl(SERVER_API_TOWN_NAMES)))
            {
                townFilter.AddOption(town);
            }
            listEvents.AddFilter(townFilter);

            // kind filter, from the events' tags
            ListElementFilter tagFilter = new ListElementFilter(FILTER_ID_TAG, "TIPOLOGIA", "Seleziona la tipologia", ListElementFilter.FilterDisplayType.DropDown, true);

            foreach (CytaNiaEvento ev in events)
            {
                BaseElement evItem = new BaseElement()
                {
                    Id = new ElementId("detailgallery", PREFIX_EVENT + ev.Id),
                    Title = ev.Titolo,
                    Subtitle = ev.Comune,
                    Eyelet = ev.GetShortDateString(),
                    Icon = ev.ImgSommario ?? ev.Img,
                    Latitude = ParseCoordinate(ev.CoX),
                    Longitude = ParseCoordinate(ev.CoY),
                    Aspect = GetAspect(COLOR_EVENTS)
                };
                evItem.AddFilterMatch(FILTER_ID_TOWN, ev.Comune);
                foreach (string tag in ev.Tags ?? new List<string>())
                {
                    tagFilter.AddOption(tag);
                    evItem.AddFilterMatch(FILTER_ID_TAG, tag);
                }
                listEvents.ChildElements.Add(evItem);
            }
            // The tag filter is attached after the loop, because its options are known only once
            // every event has been read. The town filter is therefore listed first.
            listEvents.AddFilter(tagFilter);
            return new ServerResponse(listEvents);
        }

        /// <summary>
        /// Lists itineraries sorted by title. Each item is a 'map' element whose id
        /// 'itinerario_&lt;id&gt;' opens GetItinerary.
        /// </summary>
        private async Task<ServerResponse> GetItinerariesList()
        {
            List<CytaNiaItinerario> itineraries = CytaNiaItinerario.ListFromJson(await GetJsonFromUrl(SERVER_API_ITINERARIES));
            itineraries.Sort(new CytaNiaItinerario.CytaNiaItinerarioComparer());

            ListElement listItineraries = new ListElement
            {
                Id = new ElementId("list", ID_LIST_ITINERARIES),
                Title = TITLE_ITINERARIES,
                Aspect = GetAspect(COLOR_ITINERARIES),
                ChildElements = itineraries.Select(it => new BaseElement()
                {
                    Id = new ElementId("map", PREFIX_ITINERARY + it.Id),
                    Title = it.Titolo,
                    Subtitle = it.Sottotitolo,
                    Icon = it.Foto,
                    Aspect = GetAspect(COLOR_ITINERARIES)
                }).ToList()
            };
            return new ServerResponse(listItineraries);
        }

        #endregion

        #region Details

        /// <summary>
        /// Looks the town up by id through the list endpoint and answers Unavailable when no entry
        /// comes back. The menu gallery shows every town image captioned with the town name. One
        /// child entry is added for each POI group that has at least one category, in the order
        /// m_poiGroups enumerates its keys. Each entry's id '&lt;group&gt;_&lt;townId&gt;' routes
        /// to GetPoisList.
        /// </summary>
        private async Task<ServerResponse> GetTown(string townId)
        {
            CytaNiaComuneExtraInfo town = CytaNiaComuneExtraInfo.ListFromJson(await GetJsonFromUrl(Query(SERVER_API_TOWNS, "id", townId))).FirstOrDefault();
            if (town == null)
                return new ServerResponse(ResponseStatus.Unavailable, null);
            CytaNiaPoiExtraCategorie categories = CytaNiaPoiExtraCategorie.FromJson(await GetJsonFromUrl(Query(SERVER_API_TOWN_CATEGORIES, "comune", townId)));

            MenuElement menu = new MenuElement()
            {
                Id = new ElementId("menu", PREFIX_TOWN + town.Id),
                Title = town.Comune,
                HeaderTitle = town.Comune,
                HasBeacon = town.Beacons,
                Aspect = GetAspect(COLOR_TOWNS),
                Gallery = (town.Immagini ?? new List<string>()).Select(img => new ElementGalleryItem(img, town.Comune)).ToList(),
                ChildElements = new List<BaseElement>()
            };

            foreach (string group in m_poiGroups.Keys)
            {
                if (GetPoiGroup(categories, group)?.Count > 0)
                    menu.ChildElements.Add(new BaseElement()
                    {
                        Id = new ElementId("list", group + "_" + town.Id),
                        Title = m_poiGroups[group],
                        Subtitle = town.Comune,
                        Icon = "menu_" + group + ".png",
                        Aspect = GetAspect(COLOR_PLACES)
                    });
            }
            return new ServerResponse(menu);
        }

        /// <summary>
        /// Fetches one POI by its escaped id and maps it to a gallery detail. The main image heads
        /// the gallery, the AR and VR URLs become external ids, and a video URL becomes a video
        /// element. The contact fields and each Altro pair become info rows, and blank ones are
        /// left out.
        /// </summary>
        private async Task<ServerResponse> GetPoi(string poiId)
        {
            CytaNiaPoi poi = CytaNiaPoi.FromJson(await GetJsonFromUrl(SERVER_API_POIS + "/" + Uri.EscapeDataString(poiId)));

            DetailWithGalleryElement detail = new DetailWithGalleryElement()
            {
                Id = new ElementId("detailgallery", PREFIX_POI + poi.Id),
                Title = poi.Nome,
                Subtitle = poi.Citta,
                Icon = poi.Img,
                MainTitle = poi.Nome,
                MainSubtitle = poi.Preview,
                MainText = poi.Testo,
                HeaderImage = poi.Img,
                Latitude = ParseCoordinate(poi.CoX),
                Longitude = ParseCoordinate(poi.CoY),
                Aspect = GetAspect(COLOR_PLACES),
                Gallery = GetGallery(poi.Img, null, poi.Galleria),
                Infos = new List<ElementInfoItem>(),
                ARElementId = GetExternalId(poi.UrlAr),
                VRElementId = GetExternalId(poi.UrlVr),
                VideoElement = string.IsNullOrWhiteSpace(poi.Video) ? null : GetVideoElement(PREFIX_POI + poi.Id, poi.Nome, poi.Video),
                HasSensorialProfile = poi.Tags != null && poi.Tags.Contains(TAG_SENSORIAL_PROFILE)
            };

            // GetFullPlaceString returns object. The cast yields the string, and AddInfo skips it
            // when it is blank.
            AddInfo(detail, "Indirizzo:", poi.GetFullPlaceString() as string);
            AddInfo(detail, "Telefono:", poi.Telefono, ElementInfoItem.ElementInfoItemType.Phone);
            AddInfo(detail, "Email:", poi.Email, ElementInfoItem.ElementInfoItemType.Email);
            AddInfo(detail, "Sito web:", poi.Sitoweb, ElementInfoItem.ElementInfoItemType.Website);
            if (poi.Altro != null)
            {
                foreach (KeyValuePair<string, string> info in poi.Altro)
                    AddInfo(detail, info.Key + ":", info.Value);
            }
            return new ServerResponse(detail);
        }

        /// <summary>
        /// Builds the same detail shape as a POI. ImgSommario is the list icon when present, and
        /// DescImg becomes the caption of the main image in the gallery.
        /// </summary>
        private async Task<ServerResponse> GetEvent(string eventId)
        {
            CytaNiaEvento ev = CytaNiaEvento.FromJson(await GetJsonFromUrl(SERVER_API_EVENTS + "/" + Uri.EscapeDataString(eventId)));

            DetailWithGalleryElement detail = new DetailWithGalleryElement()
            {
                Id = new ElementId("detailgallery", PREFIX_EVENT + ev.Id),
                Title = ev.Titolo,
                Subtitle = ev.Comune,
                Eyelet = ev.GetShortDateString(),
                Icon = ev.ImgSommario ?? ev.Img,
                MainTitle = ev.Titolo,
                MainSubtitle = ev.Sottotitolo?.ToString(),
                MainText = ev.Testo,
                HeaderImage = ev.Img,
                Latitude = ParseCoordinate(ev.CoX),
                Longitude = ParseCoordinate(ev.CoY),
                Aspect = GetAspect(COLOR_EVENTS),
                Gallery = GetGallery(ev.Img, ev.DescImg, ev.Galleria),
                Infos = new List<ElementInfoItem>()
            };

            // Booking appears only when Prenotabile is exactly '1' and a URL is set. The place
            // count is 0 when PostiDisponibili is missing or not a number, so '12' gives 12 and
            // 'n/d' gives 0.
            if (ev.Prenotabile == "1" && !string.IsNullOrWhiteSpace(ev.UrlPrenotazione))
            {
                detail.BookingUrl = ev.UrlPrenotazione;
                detail.AvailablePlaces = int.TryParse(ev.PostiDisponibili, out int places) ? places : 0;
            }

            AddInfo(detail, "Quando:", ev.GetFullTimeString() as string);
            AddInfo(detail, "Dove:", ev.GetFullPlaceString() as string);
            AddInfo(detail, "Indirizzo:", ev.Indirizzo);
            AddInfo(detail, "Organizzatore:", ev.Gestore);
            return new ServerResponse(detail);
        }

        /// <summary>
        /// Makes two requests: one for the itinerary and one for its stops from '&lt;id&gt;/poi'.
        /// The stops keep the server's order and open through GetStop via their 'tappa_' ids.
        /// </summary>
        private async Task<ServerResponse> GetItinerary(string itineraryId)
        {
            CytaNiaItinerario itinerary = CytaNiaItinerario.FromJson(await GetJsonFromUrl(SERVER_API_ITINERARIES + "/" + Uri.EscapeDataString(itineraryId)));
            List<CytaNiaPoiItinerario> stops = CytaNiaPoiItinerario.ListFromJson(await GetJsonFromUrl(SERVER_API_ITINERARIES + "/" + Uri.EscapeDataString(itineraryId) + "/poi"));

            MapElement map = new MapElement()
            {
                Id = new ElementId("map", PREFIX_ITINERARY + itinerary.Id),
                Title = itinerary.Titolo,
                Subtitle = itinerary.Sottotitolo,
                Icon = itinerary.Foto,
                MainTitle = itinerary.Titolo,
                MainSubtitle = itinerary.Sottotitolo,
                MainText = itinerary.Descrizione,
                HeaderImage = itinerary.Foto,
                Aspect = GetAspect(COLOR_ITINERARIES),
                ChildElements = new List<BaseElement>()
            };

            foreach (CytaNiaPoiItinerario stop in stops)
            {
                // Count is read before Add, so the first stop's subtitle is 'Tappa 1' and the
                // third stop's is 'Tappa 3'.
                map.ChildElements.Add(new BaseElement()
                {
                    Id = new ElementId("detailgallery", PREFIX_STOP + stop.Id),
                    Title = stop.Name,
                    Subtitle = "Tappa " + (map.ChildElements.Count + 1),
                    Latitude = ParseCoordinate(stop.CoX),
                    Longitude = ParseCoordinate(stop.CoY),
                    Aspect = GetAspect(COLOR_ITINERARIES)
                });
            }
            return new ServerResponse(map);
        }

        /// <summary>
        /// Fetches a stop on its own from the stops endpoint; only its address becomes an info row.
        /// </summary>
        private async Task<ServerResponse> GetStop(string stopId)
        {
            CytaNiaPoiItinerario stop = CytaNiaPoiItinerario.FromJson(await GetJsonFromUrl(SERVER_API_STOPS + "/" + Uri.EscapeDataString(stopId)));

            DetailWithGalleryElement detail = new DetailWithGalleryElement()
            {
                Id = new ElementId("detailgallery", PREFIX_STOP + stop.Id),
                Title = stop.Name,
                MainTitle = stop.Name,
                MainText = stop.Descrizione,
                Latitude = ParseCoordinate(stop.CoX),
                Longitude = ParseCoordinate(stop.CoY),
                Aspect = GetAspect(COLOR_ITINERARIES),
                Infos = new List<ElementInfoItem>()
            };
            AddInfo(detail, "Indirizzo:", stop.Indirizzo);
            return new ServerResponse(detail);
        }

        /// <summary>
        /// Lazy cache: the config is fetched once and reused until GetShuttlesMap clears it.
        /// </summary>
        private async Task<CytaNiaNavetteConfiguration> GetShuttlesConfiguration()
        {
            if (m_shuttles == null)
                m_shuttles = CytaNiaNavetteConfiguration.FromJson(await GetJsonFromUrl(SERVER_API_SHUTTLES));
            return m_shuttles;
        }

        private async Task<ServerResponse> GetShuttlesMap()
        {
            // Clearing first forces a fresh config each time the live map opens, so later
            // GetTrackerPositions calls use the current URLs and credentials.
            m_shuttles = null;
            CytaNiaNavetteConfiguration config = await GetShuttlesConfiguration();
            // Devices come from the tracker URL in the config, using that config's Basic
            // credentials, not from the CytaNia server. Each device becomes a 'moving' child keyed
            // by its Id.
            List<Devices> devices = JsonConvert.DeserializeObject<List<Devices>>(
                await GetJsonFromUrl(config.RootUri + config.ApiDevices, config.Username, config.Password), CytaNia.Converter.Settings);

            LiveMapElement map = new LiveMapElement()
            {
                Id = new ElementId("livemap", ID_LIVEMAP_SHUTTLES),
                Title = TITLE_SHUTTLES,
                Latitude = config.MapCenterLatitude,
                Longitude = config.MapCenterLongitude,
                MapRadius = config.MapRadius,
                UpdateDelay = config.UpdateDelay,
                MaxRetries = config.MaxRetries,
                Aspect = GetAspect(COLOR_SHUTTLES),
                ChildElements = devices.Select(device => new BaseElement()
                {
                    Id = new ElementId("moving", device.Id.ToString()),
                    Title = device.Name,
                    Icon = ICON_SHUTTLE,
                    Aspect = GetAspect(COLOR_SHUTTLES)
                }).ToList()
            };
            return new ServerResponse(map);
        }

        /// <summary>
        /// The beacon content id is used directly as the element id. The gallery lists the
        /// content's own images first, then one captioned image for each nearby POI.
        /// </summary>
        private async Task<ServerResponse> GetBeaconContent(string contentId)
        {
            CytaNiaBeaconContent content = CytaNiaBeaconContent.FromJson(await GetJsonFromUrl(SERVER_API_BEACONS + "/" + Uri.EscapeDataString(contentId)));

            DetailWithGalleryElement detail = new DetailWithGalleryElement()
            {
                Id = new ElementId("beacon", contentId),
                Title = content.GetLocalizedTitolo(),
                MainTitle = content.GetLocalizedTitolo(),
                MainText = content.GetLocalizedDescrizione(),
                HasBeacon = true,
                Aspect = GetAspect(COLOR_PLACES),
                Gallery = (content.Immagini ?? new List<string>()).Select(img => new ElementGalleryItem(img)).ToList()
            };

            // points of interest near the beacon: one captioned image each
            foreach (CytaNiaBeaconPoi poi in content.Poi ?? new List<CytaNiaBeaconPoi>())
            {
                detail.Gallery.Add(new ElementGalleryItem(poi.Immagine as string, poi.GetLocalizedNome()));
            }
            return new ServerResponse(detail);
        }

        /// <summary>
        /// Builds a product's profile tree. The id may be 'poi_42' or a bare '42'; both give the
        /// product id '42'. Two requests fetch all the levels and the correct ones. Each level is
        /// linked under its parent when ParentId names a fetched level, and otherwise under a
        /// synthetic root that carries the product id. The correct profiles are mapped to those
        /// same level objects, and any id that is not among the levels is dropped.
        /// </summary>
        private async Task<ServerResponse> GetSensorialProfile(string id)
        {
            string productId = id.StartsWith(PREFIX_POI) ? id.Substring(PREFIX_POI.Length) : id;
            string api = SERVER_API_PROFILES + "/" + Uri.EscapeDataString(productId);
            List<CytaNiaSensorialProfile> profiles = CytaNiaSensorialProfile.ListFromJson(await GetJsonFromUrl(api));
            List<CytaNiaSensorialProfile> correctProfiles = CytaNiaSensorialProfile.ListFromJson(await GetJsonFromUrl(api + "/" + SERVER_API_CORRECT_PROFILES));

            // Link the levels: first level has no parent, leaves have an empty next level
            Dictionary<string, SensorialProfileLevel> levels = new Dictionary<string, SensorialProfileLevel>();
            // Two passes are needed: the first creates every level, so the second can link a child
            // that is listed before its parent.
            foreach (CytaNiaSensorialProfile profile in profiles)
            {
                SensorialProfileLevel level = profile.ToSensorialProfileLevel();
                level.nextLevel = new List<SensorialProfileLevel>();
                levels[profile.Id] = level;
            }
            SensorialProfileLevel root = new SensorialProfileLevel() { id = productId, name = productId, description = TITLE_SENSORIAL_PROFILE, nextLevel = new List<SensorialProfileLevel>() };
            foreach (CytaNiaSensorialProfile profile in profiles)
            {
                // For example, with levels A (no parent) and B (ParentId 'A'), A goes under the
                // root, and B goes under A with its parent set to A. An unknown ParentId also puts
                // the level under the root, and children of the root keep a null parent.
                if (!string.IsNullOrEmpty(profile.ParentId) && levels.TryGetValue(profile.ParentId, out SensorialProfileLevel parent))
                {
                    levels[profile.Id].parent = parent;
                    parent.nextLevel.Add(levels[profile.Id]);
                }
                else
                    root.nextLevel.Add(levels[profile.Id]);
            }

            SensorialProfileElement element = new SensorialProfileElement()
            {
                Id = new ElementId("sensorialprofile", id),
                Title = TITLE_SENSORIAL_PROFILE,
                ProductId = productId,
                RootSensorialProfileLevel = root,
                CorrectProfiles = new ObservableCollection<SensorialProfileLevel>(correctProfiles.Where(p => levels.ContainsKey(p.Id)).Select(p => levels[p.Id])),
                Aspect = GetAspect(COLOR_PLACES)
            };
            return new ServerResponse(element);
        }

        /// <summary>
        /// Starts from the embedded home XML, and returns the embedded response unchanged when it
        /// carries no data. The embedded XML must describe a HomeElement for the cast. The extra
        /// config is fetched here only when GetAppConfiguration has not cached it yet. Remote
        /// backgrounds replace the gallery only when the list is non-empty, and a non-blank
        /// tutorial URL adds a tutorial video.
        /// </summary>
        private async Task<ServerResponse> GetHome(ElementId id)
        {
            ServerResponse local = await m_embedded.GetElement(id);
            if (string.IsNullOrWhiteSpace(local.DataString))
                return local;

            HomeElement home = (HomeElement)await BaseElement.FromXml(local.DataString, typeof(HomeElement));
            if (m_appExtraConfig == null)
                m_appExtraConfig = CytaNiaAppExtraConfig.FromJson(await GetJsonFromUrl(SERVER_API_APP_CONFIG));
            if (m_appExtraConfig.HomeBackgrounds != null && m_appExtraConfig.HomeBackgrounds.Count > 0)
                home.Gallery = m_appExtraConfig.HomeBackgrounds.Select(img => new ElementGalleryItem(img)).ToList();
            if (!string.IsNullOrWhiteSpace(m_appExtraConfig.TutorialUrl))
                home.TutorialElement = GetVideoElement("tutorial", "Tutorial", m_appExtraConfig.TutorialUrl);
            return new ServerResponse(home);
        }

        #endregion

        #region CytaNia extras

        /// <summary>
        /// Posts {prodotto, voto} to the rating endpoint. A failure comes back as an Error result
        /// rather than an exception.
        /// </summary>
        public async Task<CytaNiaResult> SendRating(string productId, int rating)
        {
            return await PostToServer(SERVER_API_SEND_RATING, new { prodotto = productId, voto = rating });
        }

        /// <summary>
        /// Posts {prodotto, profilo}, with the same error handling as SendRating.
        /// </summary>
        public async Task<CytaNiaResult> SendSensorialProfile(string productId, string profileId)
        {
            return await PostToServer(SERVER_API_SEND_PROFILE, new { prodotto = productId, profilo = profileId });
        }

        #endregion

        #region IServerAdapter implementation

        /// <summary>
        /// A blank code keeps the previous request language, but the embedded adapter still
        /// receives the code unchanged.
        /// </summary>
        public void SetLocale(string iso2LanguageCode)
        {
            if (!string.IsNullOrWhiteSpace(iso2LanguageCode))
                m_language = iso2LanguageCode;
            m_embedded.SetLocale(iso2LanguageCode);
        }

        /// <summary>
        /// Starts from the embedded XML config, then replaces its beacons with the server's list,
        /// sets the AR/VR app links and refreshes the cached home extras. Any failure, whether in
        /// the embedded part or in one of the three requests, yields Unavailable and no partial
        /// config.
        /// </summary>
        public async Task<ServerResponse> GetAppConfiguration()
        {
            try
            {
                AppConfiguration appConf = AppConfiguration.FromXml((await m_embedded.GetAppConfiguration()).DataString);

                // Beacons
                appConf.Beacons = new List<BeaconDefinition>();
                // Skips beacons whose major or minor is not numeric; for example, major '12' with
                // minor 'x' is dropped. The content id serves both as the identifier and as the
                // 'beacon' element that GetElement opens.
                foreach (ElencoBeacons beacon in CytaNiaElencoBeacons.FromJson(await GetJsonFromUrl(SERVER_API_BEACONS)).Elenco)
                {
                    if (int.TryParse(beacon.Major, out int major) && int.TryParse(beacon.Minor, out int minor))
                    {
                        appConf.Beacons.Add(new BeaconDefinition
                        {
                            UUID = beacon.Uuid,
                            Major = major,
                            Minor = minor,
                            Identifier = beacon.ContentId,
                            Element = new ElementId("beacon", beacon.ContentId)
                        });
                    }
                }

                // AR/VR app download links
                CytaNiaMultimediaAppExtraInfo multimedia = CytaNiaMultimediaAppExtraInfo.FromJson(await GetJsonFromUrl(SERVER_API_MULTIMEDIA));
                appConf.MultimediaApp = new MultimediaAppConfiguration
                {
                    IosDownloadInfo = new MultimediaAppConfiguration.DownloadInfo { DownloadUrl = multimedia.Ios, FallbackUrl = multimedia.IosFallback },
                    AndroidDownloadInfo = new MultimediaAppConfiguration.DownloadInfo { DownloadUrl = multimedia.Android, FallbackUrl = multimedia.AndroidFallback }
                };

                // Home gallery and tutorial, applied by GetElement
                m_appExtraConfig = CytaNiaAppExtraConfig.FromJson(await GetJsonFromUrl(SERVER_API_APP_CONFIG));
                return new ServerResponse(appConf);
            }
            catch
            {
                return new ServerResponse(ResponseStatus.Unavailable, null);
            }
        }

        /// <summary>
        /// Beacon setup comes from embedded resources, while the server's beacon list is applied in
        /// GetAppConfiguration.
        /// </summary>
        public async Task<ServerResponse> GetBeaconsConfiguration()
        {
            return await m_embedded.GetBeaconsConfiguration();
        }

        /// <summary>
        /// Known types and ids return from inside the try. Unmatched ones break out of the switch
        /// and fall through to the embedded adapter below. A FileNotFoundException, raised by
        /// SendRequest on a 401 or 404, maps to Unavailable, and any other exception maps to Error.
        /// </summary>
        public async Task<ServerResponse> GetElement(ElementId id)
        {
            try
            {
                // Splits at the first underscore only: 'luoghi_12' gives ['luoghi', '12'],
                // 'poi_a_b' gives ['poi', 'a_b'], and 'eventi' gives ['eventi'].
                string[] splitted = id.Id.Split(new[] { '_' }, 2);
                switch (id.Type)
                {
                    case "home":
                        return await GetHome(id);
                    case "list":
                        if (id.Id == ID_LIST_TOWNS)
                            return await GetTownsList();
                        if (id.Id == ID_LIST_EVENTS)
                            return await GetEventsList();
                        if (id.Id == ID_LIST_ITINERARIES)
                            return await GetItinerariesList();
                        // A POI group list id of the form '<group>_<townId>'. Any other underscore
                        // id under 'list' falls through to the embedded adapter.
                        if (splitted.Length == 2 && m_poiGroups.ContainsKey(splitted[0]))
                            return await GetPoisList(splitted[0], splitted[1]);
                        break;
                    case "menu":
                        // Because the prefix ends in '_', the split always yields two parts here,
                        // so splitted[1] exists even if it is empty.
                        if (id.Id.StartsWith(PREFIX_TOWN))
                            return await GetTown(splitted[1]);
                        break;
                    case "detailgallery":
                        if (id.Id.StartsWith(PREFIX_POI))
                            return await GetPoi(splitted[1]);
                        if (id.Id.StartsWith(PREFIX_EVENT))
                            return await GetEvent(splitted[1]);
                        if (id.Id.StartsWith(PREFIX_STOP))
                            return await GetStop(splitted[1]);
                        break;
                    case "map":
                        if (id.Id.StartsWith(PREFIX_ITINERARY))
                            return await GetItinerary(splitted[1]);
                        break;
                    case "livemap":
                        if (id.Id == ID_LIVEMAP_SHUTTLES)
                            return await GetShuttlesMap();
                        break;
                    case "beacon":
                        // Beacon and sensorial profile ids go to the server unsplit;
                        // GetSensorialProfile removes a 'poi_' prefix itself.
                        return await GetBeaconContent(id.Id);
                    case "sensorialprofile":
                        return await GetSensorialProfile(id.Id);
                }
            }
            catch (FileNotFoundException)
            {
                return new ServerResponse(ResponseStatus.Unavailable, null);
            }
            catch
            {
                return new ServerResponse(ResponseStatus.Error, null);
            }

            // Static elements
            return await m_embedded.GetElement(id);
        }

        /// <summary>
        /// Images and thumbnails are served only from the embedded resources.
        /// </summary>
        public async Task<ServerResponse> GetImage(string id)
        {
            return await m_embedded.GetImage(id);
        }

        public async Task<ServerResponse> GetThumbnail(ElementId id)
        {
            return await m_embedded.GetThumbnail(id);
        }

        /// <summary>
        /// Uses the cached shuttle config, fetching it if needed, and reads positions from the
        /// tracker with Basic authentication. Fixes older than MaxValidTimespan seconds are
        /// dropped; with 60, a fix from 90 seconds ago is removed. Positions without a fix time are
        /// kept, and a zero or negative timespan keeps all of them. Any failure returns null rather
        /// than throwing.
        /// </summary>
        public async Task<List<Positions>> GetTrackerPositions()
        {
            try
            {
                CytaNiaNavetteConfiguration config = await GetShuttlesConfiguration();
                List<Positions> positions = JsonConvert.DeserializeObject<List<Positions>>(
                    await GetJsonFromUrl(config.RootUri + config.ApiPositions, config.Username, config.Password), CytaNia.Converter.Settings);

                // drop old fixes
                DateTimeOffset oldest = DateTimeOffset.UtcNow.AddSeconds(-config.MaxValidTimespan);
                return positions.Where(pos => config.MaxValidTimespan <= 0 || pos.FixTime == null || pos.FixTime >= oldest).ToList();
            }
            catch
            {
                return null;
            }
        }

        #endregion
    }
}
