/*
 * Central singleton of the app. Init sets the language on the server adapter and creates the
 * instance, and LoadAppConfiguration then fills CurrentConfiguration, which the root, beacon and
 * notification methods read. Elements come through the adapter, either ready-made or parsed from
 * XML into the class ElementTypes maps to their type, and are passed to Prism pages under
 * "element". Beacon region events set CurrentLocationElement and publish BeaconZoneEnteredEvent. A
 * zone from a notification is opened only once the root page is shown. The navigation service and
 * event aggregator are kept from the last caller that passed them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppTurismo.Events;
using AppTurismo.Interfaces;
using AppTurismo.Model;
using AppTurismo.Model.Elements;
using AppTurismo.ServerAdapters;
using AppTurismo.ServerAdapters.GpsTrackers;
using AppTurismo.ViewModels;
using EstimoteBeacons;
using EstimoteBeaconsManager;
using Plugin.GoogleAnalytics;
using Prism.Events;
using Prism.Navigation;
using Xamarin.Forms;

namespace AppTurismo.Managers
{
    /// <summary>
    /// Holds the app configuration and the server adapter, and opens every element on its page.
    /// </summary>
    public class AppManager
    {
        /// <summary>
        /// Absolute Prism path that resets the navigation stack. The root element's page name is
        /// appended, e.g. "/MainPage/AppTurismoNavigationPage/HomeElementPage" for a "home" root.
        /// </summary>
        private const string RootPagePath = "/MainPage/AppTurismoNavigationPage/";

        /// <summary>
        /// ElementId.Type -> element class (for the XML) and registered page ("external" and "moving" have no page).
        /// </summary>
        private static readonly Dictionary<string, (Type ElementType, string Page)> ElementTypes = new Dictionary<string, (Type, string)>
        {
            { "list", (typeof(ListElement), "ListElementPage") },
            { "detail", (typeof(DetailElement), "DetailElementPage") },
            { "detailgallery", (typeof(DetailWithGalleryElement), "DetailWithGalleryElementPage") },
            { "beacon", (typeof(DetailWithGalleryElement), "DetailWithGalleryElementPage") },
            { "home", (typeof(HomeElement), "HomeElementPage") },
            { "menu", (typeof(MenuElement), "MenuElementPage") },
            { "map", (typeof(MapElement), "MapElementPage") },
            { "livemap", (typeof(LiveMapElement), "LiveMapElementPage") },
            { "video", (typeof(VideoElement), "VideoElementPage") },
            { "externalvideo", (typeof(ExternalVideoElement), "ExternalVideoElementPage") },
            { "about", (typeof(AboutElement), "AboutElementPage") },
            { "webview", (typeof(WebviewElement), "WebviewElementPage") },
            { "qrcode", (typeof(QRCodeScannerElement), "QrCodeScannerElementPage") },
            { "sensorialprofile", (typeof(SensorialProfileElement), "SensorialProfileElementPage") },
            { "base", (typeof(BaseElement), "BaseElementPage") },
            { "external", (typeof(BaseElement), null) },
            { "moving", (typeof(BaseElement), null) },
        };

        private readonly IServerAdapter _serverAdapter;
        /// <summary>
        /// Last navigation service passed in. It is the fallback when the page on screen offers
        /// none.
        /// </summary>
        private INavigationService _navigationService;
        private IEventAggregator _eventAggregator;
        private INativeEstimoteBeaconsManager _beaconsManager;
        /// <summary>
        /// Identifier of the beacon region last entered. It is compared on exit so that leaving an
        /// older region does not clear a newer one.
        /// </summary>
        private string _currentZone;
        private BaseElement _currentPageElement;
        /// <summary>
        /// Set before the first await of NavigateToRootPage and never cleared, so the root
        /// navigation starts at most once.
        /// </summary>
        private bool _rootRequested;

        public static AppManager Instance { get; private set; }
        public static string CurrentIso2LanguageCode { get; private set; }
        /// <summary>
        /// Null before Init or when the adapter is of another kind.
        /// </summary>
        public static CytaNiaServerAdapter CurrentCytaNiaAdapter => Instance?._serverAdapter as CytaNiaServerAdapter;

        public AppConfiguration CurrentConfiguration { get; private set; }
        public ElementId CurrentLocationElement { get; private set; }
        /// <summary>
        /// Set from outside. NavigateToNotificationPage clears it before opening its element, so
        /// each zone is opened once.
        /// </summary>
        public string ZoneFromNotification { get; set; }
        public bool IsRootReady { get; private set; }

        private AppManager(IServerAdapter adapter)
        {
            _serverAdapter = adapter;
            GoogleAnalytics.Current.Config.TrackingId = GoogleAnalyticsConfig.TrackingId;
            GoogleAnalytics.Current.Config.AppId = GoogleAnalyticsConfig.AppId;
            GoogleAnalytics.Current.Config.AppName = GoogleAnalyticsConfig.AppName;
            GoogleAnalytics.Current.Config.AppVersion = GoogleAnalyticsConfig.AppVersion;
            GoogleAnalytics.Current.InitTracker();
        }

        public static void Init(IServerAdapter adapter, string iso2LanguageCode)
        {
            // A null code becomes an empty string. The adapter gets the locale before the instance
            // exists, and each Init call replaces Instance with a new object.
            CurrentIso2LanguageCode = iso2LanguageCode ?? string.Empty;
            adapter.SetLocale(CurrentIso2LanguageCode);
            Instance = new AppManager(adapter);
        }

        public async Task<bool> LoadAppConfiguration()
        {
            try
            {
                // A null response, a non-OK status, missing or unparsable data, or any exception
                // all give false and leave CurrentConfiguration as it was.
                var response = await _serverAdapter.GetAppConfiguration();
                if (response == null || response.Status != ResponseStatus.OK)
                    return false;
                var configuration = response.AppConfiguration;
                // A ready object wins; the XML text is parsed only when none came back.
                if (configuration == null && !string.IsNullOrWhiteSpace(response.DataString))
                    configuration = AppConfiguration.FromXml(response.DataString);
                if (configuration == null)
                    return false;
                CurrentConfiguration = configuration;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public async Task<BaseElement> GetElement(ElementId id)
        {
            if (id == null)
                return null;
            try
            {
                var response = await _serverAdapter.GetElement(id);
                if (response == null || response.Status != ResponseStatus.OK)
                    return null;
                // Returns the ready element, or null when the response holds neither an element
                // nor data.
                if (response.Element != null || string.IsNullOrWhiteSpace(response.DataString))
                    return response.Element;
                // The XML is parsed as the class mapped to the id's type; a null or unknown type
                // falls back to BaseElement.
                return await BaseElement.FromXml(response.DataString, ElementTypes.TryGetValue(id.Type ?? "", out var type) ? type.ElementType : typeof(BaseElement));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The registered page that shows the element; null for the types that have no page.
        /// </summary>
        public string GetElementPage(ElementId id)
        {
            // A null id or a type not in the table gives "BaseElementPage"; "external" and
            // "moving" give null.
            return ElementTypes.TryGetValue(id?.Type ?? "", out var type) ? type.Page : "BaseElementPage";
        }

        /// <summary>
        /// Needs a successful LoadAppConfiguration first, since CurrentConfiguration is read
        /// without a null check. If NavigateAsync throws, IsRootReady stays false and the guard
        /// keeps later calls from retrying.
        /// </summary>
        public async Task NavigateToRootPage(INavigationService navigationService)
        {
            if (_rootRequested)
                return;
            _rootRequested = true;
            _navigationService = navigationService;
            // the root element is had first, so the root page is complete before a notification's page goes over it
            var root = await GetElement(CurrentConfiguration.rootElement);
            var parameters = new NavigationParameters();
            // If the root element could not be fetched, the page gets its ElementId under "id" in
            // place of the element under "element". "root" marks it as the root page.
            parameters.Add(root != null ? "element" : "id", (object)root ?? CurrentConfiguration.rootElement);
            parameters.Add("root", true);
            await navigationService.NavigateAsync(RootPagePath + GetElementPage(CurrentConfiguration.rootElement), parameters);
            // From here on NavigateToNotificationPage stops returning early, so a pending
            // notification zone opens over the root.
            IsRootReady = true;
            await NavigateToNotificationPage();
        }

        /// <summary>
        /// Opens the element on its page (an "external" one with the system), after having got it from the server.
        /// </summary>
        /// <returns>false when the element cannot be had or has no page.</returns>
        /// <param name="pathPrefix">Pages put before the element page.</param>
        /// <param name="absolute">The path resets the navigation from the main page.</param>
        public async Task<bool> NavigateToPage(INavigationService navigationService, ElementId id, string pathPrefix = "", bool useModalNavigation = false, bool animated = true, bool absolute = false)
        {
            if (navigationService == null || id == null)
                return false;
            _navigationService = navigationService;
            // For "external" the Id is a URI handed to the system. When the configuration has a
            // download link for it and the device reports it cannot open the URI, the download
            // link is opened instead with the same options. Without IDeviceUtils the URI is tried
            // directly.
            if (id.Type == "external")
            {
                var downloadId = CurrentConfiguration?.GetExternalAppDownloadLink(id.Id);
                var deviceUtils = DependencyService.Get<IDeviceUtils>();
                if (downloadId != null && deviceUtils != null && !deviceUtils.CanOpenUri(id.Id))
                    return await NavigateToPage(navigationService, downloadId, pathPrefix, useModalNavigation, animated, absolute);
                try
                {
                    // A malformed URI throws inside the try and yields false.
                    Device.OpenUri(new Uri(id.Id));
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            var page = GetElementPage(id);
            // Types without a page are not fetched and give false, as does a failed fetch.
            var element = page == null ? null : await GetElement(id);
            if (element == null)
                return false;
            var parameters = new NavigationParameters();
            parameters.Add("element", element);
            // E.g. absolute true, prefix "NavigationPage/" and type "detail" give
            // "/NavigationPage/DetailElementPage".
            await navigationService.NavigateAsync((absolute ? "/" : "") + pathPrefix + page, parameters, useModalNavigation, animated);
            return true;
        }

        public void LogPageToAnalytics(string pageName)
        {
            GoogleAnalytics.Current.Tracker.SendView(pageName);
        }

        public void SetAsCurrentPage(BaseElement element)
        {
            _currentPageElement = element;
        }

        public Task<List<Positions>> GetTrackerPositions()
        {
            // A null task from the adapter becomes a completed task with a null list, so callers
            // can always await it.
            return _serverAdapter.GetTrackerPositions() ?? Task.FromResult<List<Positions>>(null);
        }

        /// <summary>
        /// Monitors the beacon regions of the configuration: entering one makes its element the current location.
        /// </summary>
        public async void StartLocationServices()
        {
            // Once a manager has been taken, later calls return here. With no valid regions no
            // manager is taken, so a later call can still start monitoring.
            if (!StaticAppConfiguration.UseBeacons || _beaconsManager != null || CurrentConfiguration?.Beacons == null)
                return;
            var regions = CurrentConfiguration.Beacons.Where(b => b.IsValidBeacon()).Select(b => b.GetRegion()).ToList();
            _beaconsManager = regions.Count > 0 ? DependencyService.Get<INativeEstimoteBeaconsManager>() : null;
            if (_beaconsManager == null)
                return;
            // The handlers are attached only once, because the manager guard above stops later
            // calls. Entering any region makes it the current zone.
            _beaconsManager.OnEnteredRegion += (s, region) => SetCurrentZone(region.Identifier);
            _beaconsManager.OnExitedRegion += (s, region) =>
            {
                if (region.Identifier == _currentZone)
                    SetCurrentZone(null);
            };
            try
            {
                // Background monitoring is requested only where the device supports it. If the
                // service does not start, the manager is kept and nothing retries. Exceptions are
                // swallowed.
                var background = DependencyService.Get<IDeviceUtils>()?.BackgroundActivitySupported ?? false;
                if (await _beaconsManager.StartService(background) == BeaconInitStatus.Success)
                    _beaconsManager.startMonitoring(regions);
            }
            catch
            {
            }
        }

        private void SetCurrentZone(string zone)
        {
            // The state change and the event publish run on the main thread. Nothing is published
            // until an event aggregator has been given through
            // NavigateToNotificationPage(navigationService, eventAggregator). A zone with no
            // element publishes null.
            Device.BeginInvokeOnMainThread(() =>
            {
                _currentZone = zone;
                CurrentLocationElement = zone == null ? null : CurrentConfiguration.getElementForZone(zone);
                _eventAggregator?.GetEvent<BeaconZoneEnteredEvent>().Publish(CurrentLocationElement);
            });
        }

        /// <summary>
        /// Opens the element of the beacon zone the user is in, unless it is the page shown.
        /// </summary>
        public async Task NavigateToBeaconsPage()
        {
            // Also navigates when no current page was set, because the element is then compared
            // with null.
            if (CurrentLocationElement != null && !CurrentLocationElement.Equals(_currentPageElement?.Id))
                await NavigateToPage(CurrentNavigationService(), CurrentLocationElement);
        }

        public async Task NavigateToNotificationPage(INavigationService navigationService, IEventAggregator eventAggregator)
        {
            // Kept for later beacon events and as the fallback navigation service.
            _navigationService = navigationService;
            _eventAggregator = eventAggregator;
            await NavigateToNotificationPage();
        }

        /// <summary>
        /// Opens the element of the zone of the notification the app was started from, once the root page is shown.
        /// </summary>
        public async Task NavigateToNotificationPage()
        {
            // Runs both on direct calls and at the end of NavigateToRootPage, so a zone set before
            // the root page is shown waits for it.
            if (!IsRootReady || string.IsNullOrEmpty(ZoneFromNotification) || CurrentConfiguration == null)
                return;
            var id = CurrentConfiguration.getElementForZone(ZoneFromNotification);
            // Cleared before navigating, so a repeat call does not open the same zone again.
            ZoneFromNotification = null;
            if (id != null)
                await NavigateToPage(CurrentNavigationService(), id);
        }

        /// <summary>
        /// The navigation service of the element page shown, else the one of the last call.
        /// </summary>
        private INavigationService CurrentNavigationService()
        {
            var page = Application.Current?.MainPage;
            // Walks down to the page on screen, e.g. MasterDetailPage, then its Detail
            // NavigationPage, then that one's CurrentPage.
            while (page is MasterDetailPage || page is NavigationPage)
                page = (page as MasterDetailPage)?.Detail ?? (page as NavigationPage)?.CurrentPage;
            // Uses the navigation service of that page's view model, else the last one stored.
            return (page?.BindingContext as BaseElementPageViewModel)?._navigationService ?? _navigationService;
        }
    }
}
