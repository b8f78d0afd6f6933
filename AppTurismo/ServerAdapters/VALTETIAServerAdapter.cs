/*
 * Adapts a remote tourism REST service and embedded XML resources to the app's IServerAdapter
 * element model. GetElement routes each ElementId by its type and id pattern: list ids go to
 * GetEventsList or GetPoisList, detail ids go to GetEvent, GetPoi or GetTown, and anything
 * unmatched goes to an embedded XML resource. The list builders download JSON and cache the parsed
 * events and POIs in instance fields. The detail builders then look items up in those caches and
 * fetch a list first only when its cache is empty. Server town ids map to the Towns enum and from
 * there to colors; GetAppConfiguration can replace that mapping, which changes every element built
 * after it. The builders catch exceptions and return Error or Unavailable responses.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AppTurismo.Interfaces;
using AppTurismo.Model;
using AppTurismo.Model.AspectDefinitions;
using AppTurismo.Model.VALTETIADataClasses;
using AppTurismo.Model.Elements;
using Plugin.GoogleAnalytics;
using Xamarin.Forms;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Web;
using Newtonsoft.Json;
using Color = Xamarin.Forms.Color;

namespace AppTurismo.ServerAdapters
{
    class VALTETIAServerAdapter : IServerAdapter
    {
        #region Options

        #region IDs

        // Elements options
        const string ID_LIST_TOWNS = "comuni";
        /// <summary>
        /// List ids that start with this prefix are routed to the events list by GetElement, e.g.
        /// "eventi" or "eventi_110".
        /// </summary>
        const string ID_LIST_EVENTS = "eventi";
        /// <summary>
        /// List ids that start with this prefix are routed to the POIs list; "territorio_110"
        /// narrows the list to the town with server id 110.
        /// </summary>
        const string ID_LIST_PLACES = "territorio";
        const string ID_ABOUT_PROJECT = "progetto";
        /// <summary>
        /// Sentinel meaning "no explicit row height": the list builders apply listElementHeight
        /// only when it is greater than this value.
        /// </summary>
        const int LISTELEMENT_HEIGHT_DEFAULT = -1;


        #endregion

        #region Titles

        /// <summary>
        /// Header titles passed to the list builders; GetTown and GetElement reuse the events and
        /// places titles for their per-town and cache-filling calls.
        /// </summary>
        const string TITLE_EVENTS = "GLI EVENTI";
        const string TITLE_PLACES = "SCELTI PER TE";
        const string TITLE_PROJECT = "IL PROGETTO";

        #endregion

        #region Colors

        /// <summary>
        /// Header background colors that GetElement and GetTown pass to the list builders:
        /// COLOR_EVENTS for event lists, COLOR_PLACES for POI lists.
        /// </summary>
        Color COLOR_EVENTS = Color.FromHex("#CD2682");
        Color COLOR_PLACES = Color.FromHex("#9BC325");
        Color COLOR_PROJECT = Color.FromHex("#03A1C4");


        #endregion

        #region Server

        /// <summary>
        /// Used only by GetImageUrl as the prefix for image paths that do not start with "http".
        /// </summary>
        const string SERVER_ROOT_URL = "https://www.tourism-portal.example/";
        /// <summary>
        /// REST base URL; GetApiUrl(string) appends the endpoint names below directly after the
        /// trailing slash.
        /// </summary>
        const string SERVER_API_BASE_URL = "https://www.tourism-portal.example/wp-json/wp/v2/";
        const string SERVER_API_GET_EVENTS = "events-dceroad-api";
        /// <summary>
        /// Holds the same endpoint value as SERVER_API_GET_EV_CATEGORIES.
        /// </summary>
        const string SERVER_API_GET_ITINERARIES = "categoria_eventi_road";
        const string SERVER_API_GET_TOWNS = "comuni-dceroad-api";
        const string SERVER_API_GET_POIS = "poi-dceroad-api";
        const string SERVER_API_GET_EV_CATEGORIES = "categoria_eventi_road";
        /// <summary>
        /// Absolute URL fetched directly by GetAppConfiguration, without going through GetApiUrl;
        /// its body is deserialized as a JSON array of integers.
        /// </summary>
        const string SERVER_TOWN_IDS = "https://www.app-vendor.example/demo/tourism/townids.json";

        /// <summary>
        /// Keys that link a ListElementFilter to the AddFilterMatch entries on list items, so a
        /// filter and its matches must use the same string.
        /// </summary>
        const string FILTER_ID_CATEGORY = "category";
        const string FILTER_ID_TOWN = "town";

        #endregion
        // Towns Ids, WP IDs
        readonly Dictionary<int, Towns> m_townsIds = new Dictionary<int, Towns>()
        {
            { -1, Towns.Altro },           //altro
            { 108, Towns.Campofilone },     //campofilone
            { 43, Towns.Monte_San_Giusto }, //monte-san-giusto
            { 110, Towns.Montegranaro },    //montegranaro
            { 111, Towns.Pedaso },          //pedaso
            { 109, Towns.Porto_San_Giorgio }//porto-san-giorgio
        };

        /// <summary>
        /// Per-town header colors, reached through m_townsIds (server id, then Towns, then hex).
        /// Each key also becomes one option of the events town filter. Lookups fall back to
        /// "#666666" when a town is not configured.
        /// </summary>
        readonly Dictionary<Towns, string> m_townsColors = new Dictionary<Towns, string>()
        {
            { Towns.Altro, "#666666" },                     //altro
            { Towns.Campofilone, "#03A1C4" },               //campofilone
            { Towns.Monte_San_Giusto, "#ED1C24" },          //monte-san-giusto
            { Towns.Montegranaro, "#FAB900" },              //montegranaro
            { Towns.Pedaso, "#9BC325" },                    //pedaso
            { Towns.Porto_San_Giorgio, "#CD2682" }          //porto-san-giorgio
        };

        // Caching
        List<EventCategory> m_categories = new List<EventCategory>();
        /// <summary>
        /// Replaced wholesale on every GetEventsList call with the full download, even when a town
        /// filter is given. GetElement searches it to resolve event detail ids, so it holds
        /// whatever the most recent list fetch returned.
        /// </summary>
        List<VALTETIAEvent> m_events = new List<VALTETIAEvent>();
        /// <summary>
        /// Replaced on every GetPoisList call with the full POI download, whatever townId is given,
        /// and searched by GetElement for "_pois" detail ids.
        /// </summary>
        List<VALTETIAPoi> m_pois = new List<VALTETIAPoi>();


        #endregion

        // API request string building
        #region API Request composition

        private string GetApiUrl(Dictionary<string, string> parameters = null)
        {
            // Appends each pair as "&key=value" after the base URL, then passes the whole string
            // through HttpUtility.UrlEncode.
            string url = SERVER_API_BASE_URL;
            if (parameters != null)
                foreach (string key in parameters.Keys)
                {
                    url += string.Format("&{0}={1}", key, parameters[key]);
                }
            return HttpUtility.UrlEncode(url);
        }

        /// <summary>
        /// Plain concatenation, e.g. "comuni-dceroad-api/110" becomes the base URL followed by
        /// "comuni-dceroad-api/110".
        /// </summary>
        private string GetApiUrl(string parameters)
        {
            return string.Format("{0}{1}", SERVER_API_BASE_URL, parameters);
        }

        #endregion

        // Protocol-safe FileIO and Request functions
        #region Networking methods

        private async Task<string> ReadResourceFileString(string path)
        {
            // A missing resource makes GetManifestResourceStream return null, and the StreamReader
            // constructor then throws; that and any read error end in null, which callers treat as
            // "not available".
            try
            {
                using (System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path))
                using (StreamReader sr = new StreamReader(stream))
                    return await sr.ReadToEndAsync();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the response body only on a success status; every other status throws, and the
        /// callers' catch blocks turn that into an error response.
        /// </summary>
        private async Task<string> GetJsonFromUrl(string url)
        {
            // A new client is created and disposed for each request.
            using (HttpClient client = new HttpClient())
            {
                HttpResponseMessage response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                    return await response.Content.ReadAsStringAsync();
                else
                {
                    // 401 and 404 both become FileNotFoundException carrying the URL; any other
                    // failure becomes HttpRequestException with the status code and reason phrase.
                    switch (response.StatusCode)
                    {
                        case System.Net.HttpStatusCode.Unauthorized:
                        case System.Net.HttpStatusCode.NotFound:
                            throw new FileNotFoundException(url);
                        default:
                            throw new HttpRequestException(response.StatusCode + ": " + response.ReasonPhrase);
                    }
                }
            }
        }

        /// <summary>
        /// Null gives black. Otherwise "#" is removed and the value is left-padded with zeros to
        /// six characters, so "#FFF" becomes "000FFF"; strings of six or more characters are not
        /// padded.
        /// </summary>
        private Color ColorFromJson(string hex)
        {
            if (hex == null)
                return Color.Black;
            else
            {
                hex = hex.Replace("#", "").PadLeft(6, '0');
                return Color.FromHex(hex);
            }

        }

        /// <summary>
        /// Null stays null, and values starting with "http" in any letter case are returned as they
        /// are. Anything else is joined onto SERVER_ROOT_URL with Path.Combine.
        /// </summary>
        private string GetImageUrl(string url)
        {
            if (url == null)
                return null;
            else if (url.StartsWith("http", StringComparison.CurrentCultureIgnoreCase))
                return url;
            else
                return Path.Combine(SERVER_ROOT_URL, url);
        }

        #endregion

        #region Lists

        /// <summary>
        /// Builds the events ListElement: it downloads categories and events, creates town and
        /// category filters, emits one child per event descriptor that has not ended, and sorts the
        /// children by start date. A non-empty townId keeps only descriptors of that town and
        /// leaves out the filters.
        /// </summary>
        private async Task<ServerResponse> GetEventsList(string parameters, string title, Color HeaderBackgroundColor, int listElementHeight = LISTELEMENT_HEIGHT_DEFAULT, string townId = null)
        {
            try
            {
                // Fetch categories
                m_categories = new List<EventCategory>();
                // Categories are fetched before events, so a failure here aborts the whole list
                // through the catch below and leaves m_categories empty.
                string responseString = await GetJsonFromUrl(GetApiUrl(SERVER_API_GET_EV_CATEGORIES));
                {
                    // Copied into a block-local variable so that the Task.Run lambda does not
                    // capture responseString, which is reassigned below.
                    string jsonString = responseString;
                    m_categories = await Task.Run(() => EventCategory.ListFromJson(jsonString));
                }

                // Fetch events
                responseString = await GetJsonFromUrl(GetApiUrl(parameters));
                {
                    string jsonString = responseString;
                    // Overwrites the event cache that GetElement later uses for detail lookups.
                    m_events = await Task.Run(() => VALTETIAEvent.ListFromJson(jsonString));
                }

                // Build filters
                // town
                ListElementFilter townFilter = new ListElementFilter(FILTER_ID_TOWN, "COMUNE", "Seleziona il Comune", ListElementFilter.FilterDisplayType.Checkboxes, false);

                // Option values are the Towns enum's integer values and labels are the enum names
                // with underscores turned into spaces, e.g. Monte_San_Giusto becomes "Monte San
                // Giusto".
                foreach (Towns item in m_townsColors.Keys)
                {
                    townFilter.AddOption(((int)item).ToString(), item.ToString().Replace('_', ' '));
                }

                // category
                ListElementFilter categoryFilter = new ListElementFilter(FILTER_ID_CATEGORY, "CATEGORIA", "Seleziona la Categoria", ListElementFilter.FilterDisplayType.Checkboxes, false);

                // One option per downloaded category, keyed by its Id, which items match through
                // ev.CategoriaEventiRoad.
                foreach (EventCategory item in m_categories)
                {
                    categoryFilter.AddOption(item.Id.ToString(), item.Name);
                }

                // Elements on list
                ListElement listEvents = new ListElement
                {
                    Id = new ElementId("detail", ID_LIST_EVENTS),
                    Title = title,
                    Subtype = ListElement.ListSubType.Range,
                    Aspect = new BaseAspect()
                    {
                        BackgroundColor = HeaderBackgroundColor,
                        PrimaryColor = Color.White
                    },
                    ChildElements = new List<BaseElement>()
                };

                foreach (VALTETIAEvent ev in m_events)
                {
                    // An event with no descriptors gets one default descriptor, which then goes
                    // through the same ending-date filter as any other.
                    if (ev.EventDescriptors.Length == 0)
                        ev.EventDescriptors = new EventProgramming[] { new EventProgramming() };
                    // Only descriptors whose EndingDate is now or later survive. Each one becomes
                    // its own list item, so an event held in two towns appears twice.
                    foreach (EventProgramming evDescriptor in ev.EventDescriptors.Where(evDescriptor => evDescriptor.EndingDate >= DateTime.Now))
                    {
                        // townId is compared as text with the descriptor's integer Comune, e.g.
                        // townId "110" keeps only descriptors with Comune 110.
                        if (!string.IsNullOrEmpty(townId))
                            if (evDescriptor.Comune.ToString() != townId)
                                continue;

                        // Comune -1 is excluded even though m_townsIds has a -1 key, so such items
                        // get no subtitle and the "#666666" fallback color.
                        bool isTownConfigured = (evDescriptor.Comune > -1) && m_townsIds.ContainsKey(evDescriptor.Comune);
                        // A descriptor whose StartingDate is the DateTime default shows no date
                        // and therefore sorts last.
                        bool hasValidDates = evDescriptor.StartingDate != default(DateTime);

                        // The item id has the form "<event id>_eventi_<Comune>", e.g.
                        // "123_eventi_110"; GetElement splits it back into the event id and the
                        // descriptor's town.
                        BaseElement evItem = new BaseElement()
                        {
                            Id = new ElementId("detail", ev.Id + "_eventi_" + evDescriptor.Comune),
                            Title = HttpUtility.HtmlDecode(ev.Title.Rendered),
                            Subtitle = (isTownConfigured) ? m_townsIds[evDescriptor.Comune].ToString().Replace('_', ' ') : null,
                            Icon = ev.MainFeaturedImage,
                            OptionalText = (hasValidDates) ? evDescriptor.StartingDate.ToString("dd/MM/yyyy") : null,
                            Aspect = new BaseAspect
                            {
                                BackgroundColor = (isTownConfigured) ? Color.FromHex(m_townsColors[m_townsIds[evDescriptor.Comune]]) : Color.FromHex("#666666"),
                                PrimaryColor = Color.White
                            }
                        };

                        // The match uses the server town id, while category matches use each
                        // category id of the event.
                        evItem.AddFilterMatch(FILTER_ID_TOWN, evDescriptor.Comune.ToString());

                        foreach (int catId in ev.CategoriaEventiRoad)
                        {
                            evItem.AddFilterMatch(FILTER_ID_CATEGORY, catId.ToString());
                        }

                        // Row height is set on the list aspect only when a child is added and the
                        // caller passed a value above the sentinel.
                        if (listElementHeight > LISTELEMENT_HEIGHT_DEFAULT)
                            listEvents.Aspect.ListElementHeight = listElementHeight;
                        listEvents.ChildElements.Add(evItem);
                    }
                }

                // Town-filtered lists, as built for GetTown and "eventi_<id>" ids, carry no filter
                // options.
                if (string.IsNullOrEmpty(townId))
                {
                    // Append filters (by town and by category)
                    listEvents.AddFilter(categoryFilter);
                    listEvents.AddFilter(townFilter);
                }

                // sort by date
                listEvents.ChildElements = listEvents.ChildElements.OrderBy(child => {
                    // Sorts by parsing the date back from OptionalText with the same "dd/MM/yyyy"
                    // pattern and current culture used to format it. Null or unparsable text maps
                    // to DateTime.MaxValue, so undated items go last, and OrderBy keeps insertion
                    // order for equal dates.
                    DateTime educatedGuess;
                    return (DateTime.TryParseExact(
                        child.OptionalText, 
                        "dd/MM/yyyy", 
                        CultureInfo.CurrentCulture, 
                        DateTimeStyles.AdjustToUniversal, 
                        out educatedGuess)
                           ) ? educatedGuess : DateTime.MaxValue;
                }).ToList();
                // return in adapter's common format
                return new ServerResponse(listEvents);
            }
            catch
            {
                // Any network, status or parse failure yields an Error response with no element.
                return new ServerResponse(ResponseStatus.Error, null);
            }
        }

        /// <summary>
        /// Builds an event's detail page for the descriptor town given as text. A null ev (an id
        /// not found in the cache) or a non-numeric eventDescriptorId throws inside the try and
        /// yields an Error response.
        /// </summary>
        private ServerResponse GetEvent(VALTETIAEvent ev, string eventDescriptorId)
        {
            try
            {
                // eventDescriptorId "-1" gives no itineraries link; any other value links to
                // "<id>_town", which GetElement routes to GetTown. The header color comes from
                // int.Parse of the same id, with "#666666" when the town is unknown.
                DetailElement detail = new DetailElement()
                {
                    Id = new ElementId("detail", ev.Id + "_eventi_" + eventDescriptorId),
                    Title = HttpUtility.HtmlDecode(ev.Title.Rendered),
                    Subtitle = ev.Subtitle,
                    MainTitle = ev.Title.Rendered.Normalize(),
                    MainSubtitle = ev.Subtitle,
                    HeaderImage = ev.MainFeaturedImage,
                    MainText = ev.Content.Rendered,
                    ItinerariesListId = (eventDescriptorId != "-1") ? new ElementId("detail", eventDescriptorId + "_town") : null,
                    Aspect = new BaseAspect()
                    {
                        PrimaryColor = Color.White,
                        BackgroundColor = Color.FromHex(m_townsIds.ContainsKey(int.Parse(eventDescriptorId)) ? m_townsColors[m_townsIds[int.Parse(eventDescriptorId)]] : "#666666")
                    }
                };

                detail.Gallery = new List<ElementGalleryItem>();
                detail.Infos = new List<ElementInfoItem>();

                // Unlike the list, every descriptor adds an info row here, including ended ones.
                foreach (var eventDescriptor in ev.EventDescriptors)
                {
                    // The date text is "start - end" when both dates are set, e.g. "01/06/2020 -
                    // 03/06/2020", or a single date when only one is.
                    string evDate = "";
                    if (eventDescriptor.StartingDate > DateTime.MinValue)
                    {
                        evDate += eventDescriptor.StartingDate.ToString("dd/MM/yyyy");
                    }

                    if (eventDescriptor.EndingDate > DateTime.MinValue)
                    {
                        if (!string.IsNullOrWhiteSpace(evDate))
                        {
                            evDate += " - ";
                        }
                        evDate += eventDescriptor.EndingDate.ToString("dd/MM/yyyy");
                    }

                    // The row title is the configured town name for Comune 0 or above, otherwise
                    // "Data".
                    detail.Infos.Add(new ElementInfoItem() {
                        Title = eventDescriptor.Comune >= 0 && m_townsIds.ContainsKey(eventDescriptor.Comune) ? m_townsIds[eventDescriptor.Comune].ToString().Replace("_", " ") : "Data",
                        Text = evDate,
                        Type = ElementInfoItem.ElementInfoItemType.Text });
                }

                // Gallery entries use the image strings exactly as delivered.
                foreach (string img in ev.GalleryImages)
                {
                    detail.Gallery.Add(new ElementGalleryItem() { Image = img });
                }
                return new ServerResponse(detail);
            }
            catch
            {
                return new ServerResponse(ResponseStatus.Error, null);
            }
        }

        /// <summary>
        /// Builds a town detail page from the town endpoint. It then makes two more list requests
        /// to decide whether to link the town's events and POIs, and those requests also refresh
        /// m_events and m_pois.
        /// </summary>
        private async Task<ServerResponse> GetTown(string id)
        {
            try
            {
                // Fetch town
                string responseString = await GetJsonFromUrl(GetApiUrl(SERVER_API_GET_TOWNS + "/" + id));
                string jsonString = responseString;
                VALTETIATown town = await Task.Run(() => VALTETIATown.FromJson(jsonString));

                // The color fallback "#666666" covers ids missing from either dictionary.
                DetailElement detail = new DetailElement()
                {
                    Id = new ElementId("detail", town.Id.ToString()),
                    Title = HttpUtility.HtmlDecode(town.Title.Rendered),
                    Subtitle = town.Subtitle,
                    MainTitle = town.Title.Rendered,
                    MainSubtitle = town.Subtitle,
                    HeaderImage = town.MainFeaturedImage,
                    MainText = town.Content.Rendered,
                    Aspect = new BaseAspect()
                    {
                        PrimaryColor = Color.White,
                        BackgroundColor = Color.FromHex((m_townsIds.ContainsKey(town.Id) && m_townsColors.ContainsKey(m_townsIds[town.Id])) ? m_townsColors[m_townsIds[town.Id]] : "#666666")
                    },
                    Latitude = town.Latitude,
                    Longitude = town.Longitude
                };

                detail.Gallery = new List<ElementGalleryItem>();
                detail.Infos = new List<ElementInfoItem>();
                // Contact rows are added only for non-empty values, in the order phone, email,
                // website.
                if (!string.IsNullOrEmpty(town.Phone))
                {
                    detail.Infos.Add(new ElementInfoItem() { Title = "Telefono:", Text = town.Phone, Type = ElementInfoItem.ElementInfoItemType.Phone });
                }
                if (!string.IsNullOrEmpty(town.Email))
                {
                    detail.Infos.Add(new ElementInfoItem() { Title = "Email:", Text = town.Email, Type = ElementInfoItem.ElementInfoItemType.Email });
                }
                if (!string.IsNullOrEmpty(town.Website))
                {
                    detail.Infos.Add(new ElementInfoItem() { Title = "Sito web:", Text = town.Website, Type = ElementInfoItem.ElementInfoItemType.Website });
                }

                // Both calls download the complete lists and filter them by this town; an error
                // response has no ListElement and simply leaves the matching link unset.
                ServerResponse eventsInTown = await GetEventsList(SERVER_API_GET_EVENTS, TITLE_EVENTS, COLOR_EVENTS, townId: town.Id.ToString());
                ServerResponse poisInTown = await GetPoisList(SERVER_API_GET_POIS, TITLE_PLACES, COLOR_PLACES, townId: town.Id.ToString());

                // The link "eventi_<id>" is added only when the town has at least one current
                // event; GetElement routes it back to GetEventsList with this town id.
                if (eventsInTown.Element is ListElement eventsList && eventsList != null)
                {
                    if (eventsList.ChildElements.Count > 0)
                        detail.ItinerariesListId = new ElementId("list", ("eventi_" + id));
                }

                // The link "territorio_<id>" is added only when the town has at least one POI.
                if (poisInTown.Element is ListElement poisList && poisList != null)
                {
                    if (poisList.ChildElements.Count > 0)
                        detail.POIsListId = new ElementId("list", ("territorio_" + id));
                }

                foreach (string img in town.GalleryImages)
                {
                    detail.Gallery.Add(new ElementGalleryItem() { Image = img });
                }
                return new ServerResponse(detail);
            }
            catch
            {
                return new ServerResponse(ResponseStatus.Error, null);
            }
        }

        /// <summary>
        /// Builds the POI ListElement from the POI endpoint, optionally limited to one town; unlike
        /// the events list it has no filters and no sorting.
        /// </summary>
        private async Task<ServerResponse> GetPoisList(string parameters, string title, Color HeaderBackgroundColor, int listElementHeight = LISTELEMENT_HEIGHT_DEFAULT, string townId = null)
        {
            try
            {
                // Fetch POIs
                string responseString = await GetJsonFromUrl(GetApiUrl(parameters));
                string jsonString = responseString;
                m_pois = await Task.Run(() => VALTETIAPoi.ListFromJson(jsonString));

                // Build list element
                ListElement listPois = new ListElement
                {
                    Id = new ElementId("detail", ID_LIST_PLACES),
                    Title = title,
                    Aspect = new BaseAspect()
                    {
                        BackgroundColor = HeaderBackgroundColor,
                        PrimaryColor = Color.White
                    },
                    ChildElements = new List<BaseElement>(),
                };


                // add children
                foreach (VALTETIAPoi valtetiaPoi in m_pois)
                {

                    // POI Comune is a string here, so the town filter is exact text equality with
                    // townId.
                    if (string.IsNullOrEmpty(townId) || (valtetiaPoi.Comune == townId))
                    {
                        // Comune is parsed to an int to look up the town name and color; a
                        // non-numeric Comune gives no subtitle and the grey fallback.
                        bool isTownConfigured = int.TryParse(valtetiaPoi.Comune, out int townIdInt) && m_townsIds.ContainsKey(townIdInt);

                        // The id "<poi id>_pois" is the form GetElement and the beacon definitions
                        // use for POI details.
                        BaseElement poiItem = new BaseElement()
                        {
                            Id = new ElementId("detail", valtetiaPoi.Id + "_pois"),
                            Title = HttpUtility.HtmlDecode(valtetiaPoi.Title.Rendered),
                            Subtitle = (isTownConfigured) ? m_townsIds[townIdInt].ToString().Replace('_', ' ') : null,
                            Icon = valtetiaPoi.MainFeaturedImage,
                            Aspect = new BaseAspect
                            {
                                BackgroundColor = Color.FromHex((isTownConfigured) ? m_townsColors[m_townsIds[townIdInt]] : "#666666"),
                                PrimaryColor = Color.Black
                            }
                        };

                        // The row height is applied under the same rule as in GetEventsList.
                        if (listElementHeight > LISTELEMENT_HEIGHT_DEFAULT)
                            listPois.Aspect.ListElementHeight = listElementHeight;
                        listPois.ChildElements.Add(poiItem);
                    }
                }

                // return in adapter's common format
                return new ServerResponse(listPois);
            }
            catch
            {
                return new ServerResponse(ResponseStatus.Error, null);
            }
        }

        /// <summary>
        /// Builds a POI detail page; a null poi (an id not found in the cache) throws inside the
        /// try and returns an Error response.
        /// </summary>
        private ServerResponse GetPoi(VALTETIAPoi poi)
        {
            try
            {
                // ok stays false for a non-numeric Comune, and the color lookup then falls back to
                // grey.
                bool ok = int.TryParse(poi.Comune, out int townIdInt);

                DetailElement detail = new DetailElement()
                {
                    Id = new ElementId("detail", poi.Id + "_pois"),
                    Title = HttpUtility.HtmlDecode(poi.Title.Rendered),
                    Subtitle = poi.Subtitle,
                    MainTitle = poi.Title.Rendered.Normalize(),
                    MainSubtitle = poi.Subtitle,
                    HeaderImage = poi.MainFeaturedImage,
                    MainText = poi.Content.Rendered,
                    Aspect = new BaseAspect()
                    {
                        PrimaryColor = Color.White,
                        BackgroundColor = Color.FromHex((ok) && m_townsIds.ContainsKey(townIdInt) && m_townsColors.ContainsKey(m_townsIds[townIdInt])? m_townsColors[m_townsIds[townIdInt]] : "#666666")
                    }
                };

                // Only the gallery is filled here; Infos is not assigned.
                detail.Gallery = new List<ElementGalleryItem>();

                foreach (string img in poi.GalleryImages)
                {
                    detail.Gallery.Add(new ElementGalleryItem() { Image = img });
                }
                return new ServerResponse(detail);

            }
            catch
            {
                return new ServerResponse(ResponseStatus.Error, null);
            }

        }

        #endregion

        #region IServerAdapter implementation
        /// <summary>
        /// Loads the base configuration from an embedded XML resource, adds beacons taken from POI
        /// data, then tries to refresh the town id mapping. Because later builders read m_townsIds,
        /// elements built after this call use the refreshed ids.
        /// </summary>
        public async Task<ServerResponse> GetAppConfiguration()
        {
            try
            {
                string responseString;
                // A missing resource gives null here, and any exception that follows is caught by
                // the outer catch, which returns Unavailable.
                AppConfiguration appConf = AppConfiguration.FromXml(await ReadResourceFileString("AppTurismo.Resources.valtetia_road.app.xml"));
                // Any beacons defined in the XML are replaced by the list built from POIs below.
                appConf.Beacons = new List<BeaconDefinition>();

                responseString = await GetJsonFromUrl(GetApiUrl(SERVER_API_GET_POIS));
                {
                    string jsonString = responseString;
                    List<VALTETIAPoi> pois = await Task.Run(() => VALTETIAPoi.ListFromJson(jsonString));

                    foreach (VALTETIAPoi poi in pois)
                    {
                        int major = 0;
                        int minor = 0;
                        // A POI becomes a beacon only when it has a non-blank UUID and both major
                        // and minor parse as integers.
                        if (!string.IsNullOrWhiteSpace(poi.Beacon_UUID) &&
                            int.TryParse(poi.Beacon_Major, out major) &&
                            int.TryParse(poi.Beacon_Minor, out minor)
                            )
                        {
                            // The Element id matches the POI detail id form, so a detected beacon
                            // opens that POI's detail page.
                            BeaconDefinition beacon = new BeaconDefinition
                            {
                                UUID = poi.Beacon_UUID,
                                Major = major,
                                Minor = minor,
                                Identifier = HttpUtility.HtmlDecode(poi.Title.Rendered),
                                Element = new ElementId("detail", poi.Id + "_pois")
                            };
                            appConf.Beacons.Add(beacon);

                        }
                    }
                }

                // fetch town ids
                try
                {
                    // This fetch has its own try, so failing to reach it or parse it leaves the
                    // current mapping in place and still returns the configuration.
                    responseString = await GetJsonFromUrl(SERVER_TOWN_IDS);
                    {
                        string jsonString = responseString;

                        // Towns IDs
                        List<int> townsIds = JsonConvert.DeserializeObject<List<int>>(jsonString);
                        // Only a list of exactly five ids replaces the mapping; they are assigned
                        // by position in the fixed town order below.
                        if (townsIds.Count == 5)
                        {
                            m_townsIds.Clear();
                            // -1 is always added back as Altro, so the fallback key survives the
                            // refresh.
                            m_townsIds.Add(-1, Towns.Altro);
                            m_townsIds.Add(townsIds[0], Towns.Campofilone);
                            m_townsIds.Add(townsIds[1], Towns.Monte_San_Giusto);
                            m_townsIds.Add(townsIds[2], Towns.Montegranaro);
                            m_townsIds.Add(townsIds[3], Towns.Pedaso);
                            m_townsIds.Add(townsIds[4], Towns.Porto_San_Giorgio);
                        }
                    }
                }
                catch
                {
                    // Use default values
                }
                return new ServerResponse(appConf);
            }
            catch
            {
                // Failure to load the resource, fetch POIs or parse the POIs makes the whole
                // configuration Unavailable.
                return new ServerResponse(ResponseStatus.Unavailable, null);
            }
        }

        /// <summary>
        /// Waits one second and then answers OK with an empty string payload, without making any
        /// request.
        /// </summary>
        public async Task<ServerResponse> GetBeaconsConfiguration()
        {
            await Task.Delay(1000);
            return new ServerResponse(ResponseStatus.OK, "");
        }

        /// <summary>
        /// Routes by id.Type and by the shape of id.Id. List and detail ids it does not recognize,
        /// and any other type, fall through to an embedded XML resource named after the type and
        /// id.
        /// </summary>
        public async Task<ServerResponse> GetElement(ElementId id)
        {
            switch (id.Type)
            {
                case "list":
                    // Split on '_', e.g. "eventi_110" gives ["eventi", "110"], and the second part
                    // becomes the town filter.
                    var splitted = id.Id.Split('_');
                    if (id.Id.StartsWith(ID_LIST_EVENTS))
                    {
                        if (splitted.Length == 1)
                            return await GetEventsList(SERVER_API_GET_EVENTS, TITLE_EVENTS, COLOR_EVENTS);
                        return await GetEventsList(SERVER_API_GET_EVENTS, TITLE_EVENTS, COLOR_EVENTS, townId: splitted[1]);
                    }
                    else if (id.Id.StartsWith(ID_LIST_PLACES))
                    {
                        if (splitted.Length == 1)
                            return await GetPoisList(SERVER_API_GET_POIS, TITLE_PLACES, COLOR_PLACES);
                        return await GetPoisList(SERVER_API_GET_POIS, TITLE_PLACES, COLOR_PLACES, townId: splitted[1]);
                    }
                    // A list id with neither prefix falls through to the resource lookup below.
                    break;
                case "detail":
                    if (id.Id.Contains("_eventi"))
                    {
                        // Fills the event cache only when it is empty; the list response itself is
                        // discarded.
                        if (m_events == null || m_events.Count <= 0)
                            await GetEventsList(SERVER_API_GET_EVENTS, TITLE_EVENTS, COLOR_EVENTS);
                        // For "123_eventi_110" the first part "123" is the event id and the last
                        // part "110" is the descriptor town passed to GetEvent.
                        var splittedDetailId = id.Id.Split('_');
                        return GetEvent(
                            m_events.Find(valtetiaEvent => valtetiaEvent.Id == splittedDetailId[0]),
                            id.Id.Split('_').Last()
                        );
                    }
                    else if (id.Id.Contains("_pois"))
                    {
                        // Fills the POI cache only when it is empty, discarding the list response.
                        if (m_pois == null || m_pois.Count <= 0)
                            await GetPoisList(SERVER_API_GET_POIS, TITLE_EVENTS, COLOR_EVENTS);
                        // "45_pois" becomes "45", which is matched against the cached POI ids.
                        return GetPoi(m_pois.Find(poi => poi.Id == id.Id.Replace("_pois", "")));
                    }
                    else if (id.Id.Contains("_town"))
                    {
                        // "110_town" becomes "110", which is sent to the town endpoint.
                        return await GetTown(id.Id.Replace("_town", ""));
                    }
                    break;
            }


            // For example, type "detail" and id "progetto" look up
            // "AppTurismo.Resources.valtetia_road.detail.progetto.xml".
            string elString = await ReadResourceFileString(string.Format("AppTurismo.Resources.valtetia_road.{0}.{1}.xml", id.Type, id.Id));

            // The raw XML text is returned as the payload; a missing or blank resource gives
            // Unavailable.
            if (!string.IsNullOrWhiteSpace(elString))
                return new ServerResponse(ResponseStatus.OK, elString);
            return new ServerResponse(ResponseStatus.Unavailable, null);
        }


        /// <summary>
        /// Waits one second and answers OK with an empty string payload, without using the id.
        /// </summary>
        public async Task<ServerResponse> GetImage(string id)
        {
            await Task.Delay(1000);
            return new ServerResponse(ResponseStatus.OK, "");
        }

        /// <summary>
        /// Waits one second and answers OK with an empty string payload, without using the id.
        /// </summary>
        public async Task<ServerResponse> GetThumbnail(ElementId id)
        {
            await Task.Delay(1000);
            return new ServerResponse(ResponseStatus.OK, "");
        }
        #endregion
    }
}
