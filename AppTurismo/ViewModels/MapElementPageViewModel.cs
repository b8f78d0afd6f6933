/*
 * Shows a MapElement's children both as a list and as map pins. SetElement applies an optional map
 * style, centres the map and builds pins from the children. Text search filters the full child
 * list, then rebuilds the pins and re-centres. Selecting an element from the list or an info
 * window first selects it and centres on its pin, and selecting the same element again navigates
 * to it. When the element itself has no coordinates, the map is fitted around the children's
 * bounding box.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AppTurismo.Managers;
using AppTurismo.Model;
using AppTurismo.Model.Elements;
using Plugin.Geolocator;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using MapSpan = Xamarin.Forms.GoogleMaps.MapSpan;

namespace AppTurismo.ViewModels
{
    public class MapElementPageViewModel : BaseElementPageViewModel
    {
        #region Properties
        /// <summary>
        /// Backing fields for the bound properties; _selectedElement is the element shown as
        /// selected in the list and on the map.
        /// </summary>
        private IEnumerable<BaseElement> _childElements;
        private BaseElement _selectedElement;
        private bool _noResults;
        private bool _userLocationEnabled;

        public ObservableCollection<Pin> Pins { get; set; }
        public DelegateCommand<ElementId> ItemSelectedCommand { get; set; }
        /// <summary>
        /// NoResults is recomputed only for non-null values; Count() enumerates the assigned
        /// sequence, which may be a deferred filter query from FilterListByText.
        /// </summary>
        public IEnumerable<BaseElement> ChildElements
        {
            get { return _childElements; }
            set
            {
                SetProperty(ref _childElements, value);
                if (value != null)
                {
                    NoResults = value.Count() == 0;
                }
            }
        }
        public DelegateCommand<PinClickedEventArgs> PinTappedCommand { get; set; }
        public DelegateCommand<InfoWindowClickedEventArgs> InfoWindowClickedCommand { get; set; }
        public DelegateCommand ShowDetailsCommand { get; set; }
        public DelegateCommand<string> SearchCommand { get; set; }
        public BaseElement SelectedElement
        {
            get
            {
                return _selectedElement;
            }
            set
            {
                SetProperty(ref _selectedElement, value);
            }
        }
        public bool NoResults
        {
            get { return _noResults; }
            set { SetProperty(ref _noResults, value); }
        }

        public bool UserLocationEnabled
        {
            get { return _userLocationEnabled; }
            set { SetProperty(ref _userLocationEnabled, value); }
        }

        /// <summary>
        /// Used as the fallback radius in CenterMapOn and as the minimum radius in
        /// CenterMapOnChilds.
        /// </summary>
        private double DEFAULT_MAP_RADIUS_KM = 10;
        /// <summary>
        /// Earth radius in kilometres for the great-circle formula in CenterMapOnChilds.
        /// </summary>
        public const double EarthRadiusInKilometers = 6367.0;
        /// <summary>
        /// Widens the fitted radius by 25% so that pins near the edge stay on screen.
        /// </summary>
        public const double CenterOnPinsZoomMultiplier = 1.25;
        private Map _map;

        #endregion Properties

        #region Constructors
        public MapElementPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IEventAggregator eventAggregator)
            : base(navigationService, dialogService, eventAggregator)
        {
            ItemSelectedCommand = new DelegateCommand<ElementId>((id) => { SelectElementAction(id); });
            PinTappedCommand = new DelegateCommand<PinClickedEventArgs>((ev) => { PinTappedAction(ev); });
            InfoWindowClickedCommand = new DelegateCommand<InfoWindowClickedEventArgs>((ev) => { InfoWindowClickedAction(ev); });
            ShowDetailsCommand = new DelegateCommand(() => { ShowDetailsPage(); });
            // Filtering clears pins and selection, which are bound to UI, so it is posted to the
            // main thread.
            SearchCommand = new DelegateCommand<string>((newText) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    FilterListByText(newText);
                });
            });
        }

        /// <summary>
        /// async void: the permission check is awaited, so base.OnNavigatingTo runs only after it
        /// completes. UserLocationEnabled reflects the permission status at that moment; no
        /// permission is requested here.
        /// </summary>
        public async override void OnNavigatingTo(NavigationParameters parameters)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
            UserLocationEnabled = status == PermissionStatus.Granted;

            base.OnNavigatingTo(parameters);
            // A position is requested only when permission is granted and the device reports
            // geolocation as both available and enabled.
            if (UserLocationEnabled && CrossGeolocator.Current.IsGeolocationAvailable && CrossGeolocator.Current.IsGeolocationEnabled)
            {
                CrossGeolocator.Current.GetPositionAsync();
            }
        }

        #endregion Constructors

        /// <summary>
        /// The pin tap has already made this pin's element SelectedElement, so clicking its info
        /// window passes the same Id and navigates to that element.
        /// </summary>
        private void InfoWindowClickedAction(InfoWindowClickedEventArgs ev)
        {
            if (ev != null && ev.Pin != null)
            {
                if (ev.Pin.Tag is BaseElement element)
                    SelectElementAction(element.Id);
            }
        }

        /// <summary>
        /// Each search filters mElement.ChildElements, the full list, rather than the current
        /// results, so clearing the text restores every child. The map must already be set, because
        /// its selected pin is cleared here.
        /// </summary>
        private void FilterListByText(string text)
        {
            if (MyBaseElement != null)
            {
                SelectedElement = null;
                _map.SelectedPin = null;

                var mElement = MyBaseElement as MapElement;
                ChildElements = mElement.ChildElements.Where((li) => li.IsInTextSearch(text));
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Pins are rebuilt from the filtered result. Re-centring uses the element's
                    // own coordinates, or the filtered children's extent when the element has
                    // none.
                    Pins.Clear();
                    CenterMapOn(mElement.Latitude, mElement.Longitude, mElement.MapRadius);
                    AddPinsToMap(ChildElements);
                });
            }
        }

        private void ShowDetailsPage()
        {
            if (MyBaseElement != null)
            {
                var nav = new NavigationParameters();
                nav.Add("element", MyBaseElement);
                _navigationService.NavigateAsync("DetailElementPage", nav);
            }
        }

        /// <summary>
        /// A pin whose Tag is not a BaseElement clears the selection.
        /// </summary>
        private void PinTappedAction(PinClickedEventArgs eventArgs)
        {
            if (eventArgs.Pin != null)
            {
                SelectedElement = eventArgs.Pin.Tag as BaseElement;
            }
        }

        /// <summary>
        /// The first selection of an Id selects it and animates to its pin using the element's
        /// MapRadius, or 10 km when that is null. Selecting the same Id again, compared with ==,
        /// navigates to it. Ids without a pin, such as children filtered out or without a position,
        /// only update SelectedElement.
        /// </summary>
        private async void SelectElementAction(ElementId id)
        {
            if (SelectedElement != null && SelectedElement.Id == id)
            {
                await AppManager.Instance.NavigateToPage(_navigationService, id, "", false, true, false);
            }
            else
            {
                SelectedElement = ChildElements.FirstOrDefault(el => el.Id == id);
                _map.SelectedPin = Pins.FirstOrDefault(p => (p.Tag as BaseElement).Id == id);
                if (_map.SelectedPin != null)
                {
                    CenterMapOn(
                        _map.SelectedPin.Position.Latitude,
                        _map.SelectedPin.Position.Longitude,
                        (MyBaseElement as MapElement).MapRadius, true);
                }
            }
        }

        /// <summary>
        /// Only a MapElement is handled here. A non-blank GoogleMapsStyle is parsed as JSON map
        /// style and applied before centring; this uses MapControl, which must be set by then.
        /// </summary>
        protected override void SetElement(BaseElement element)
        {
            base.SetElement(element);
            if (element is MapElement mElement)
            {
                ChildElements = mElement.ChildElements;
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!string.IsNullOrWhiteSpace(mElement.GoogleMapsStyle))
                    {
                        MapControl.MapStyle = MapStyle.FromJson(mElement.GoogleMapsStyle);
                    }
                    CenterMapOn(element.Latitude, element.Longitude, mElement.MapRadius);
                    if (mElement.HasDetailInfo)
                        AddToolbarItems();
                    AddPinsToMap(ChildElements);
                });
            }
        }


        /// <summary>
        /// Unlike the fixed fallback radius, missing coordinates here switch to fitting the map
        /// around the children.
        /// </summary>
        private void CenterMapOn(double? latitude, double? longitude, double? radius = null, bool animated = false)
        {
            if (_map == null)
                return;
            if (radius == null)
                radius = DEFAULT_MAP_RADIUS_KM;
            if (latitude != null && longitude != null)
            {
                _map.MoveToRegion(
                    MapSpan.FromCenterAndRadius(
                        new Position(latitude.Value, longitude.Value),
                        Distance.FromKilometers(radius.Value)),
                    animated);
            }
            else
                CenterMapOnChilds();
        }

        /// <summary>
        /// Centres on the midpoint of the bounding box of positioned children. The radius is the
        /// great-circle distance between the box's south-west and north-east corners, computed
        /// without the haversine factor 2, which gives half of that distance, times 1.25, and never
        /// less than 10 km. For example, corners (0,0) and (0,1): asin(sin(0.008727)) ≈ 0.008727
        /// rad, × 6367 ≈ 55.6 km, × 1.25 ≈ 69.5 km. With no positioned children, the map is not
        /// moved.
        /// </summary>
        public void CenterMapOnChilds()
        {
            double finalLat;
            double finalLong;
            double distance;

            if (ChildElements != null)
            {
                if (ChildElements.Where((e) => e.IsPositionPresent).Count() > 0)
                {
                    List<double> lats = new List<double>();
                    List<double> lons = new List<double>();
                    foreach (var o in ChildElements.Where((e) => e.IsPositionPresent))
                    {
                        lats.Add(o.Latitude.Value);
                        lons.Add(o.Longitude.Value);
                    }
                    var latMin = lats.Min();
                    var latMax = lats.Max();
                    var longMin = lons.Min();
                    var longMax = lons.Max();

                    finalLat = (latMin + latMax) / 2;
                    finalLong = (longMin + longMax) / 2;

                    // Math.Min(1, …) keeps rounding from pushing the Asin argument above 1, which
                    // would give NaN.
                    distance = (EarthRadiusInKilometers * CenterOnPinsZoomMultiplier * Math.Asin(Math.Min(1, Math.Sqrt(Math.Pow(Math.Sin((DiffRadian(latMin, latMax)) / 2.0), 2.0) + Math.Cos(ToRadian(latMin)) * Math.Cos(ToRadian(latMax)) * Math.Pow(Math.Sin((DiffRadian(longMin, longMax)) / 2.0), 2.0)))));

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _map.MoveToRegion(
                        MapSpan.FromCenterAndRadius(
                            new Position(finalLat, finalLong),
                            Distance.FromKilometers(Math.Max(DEFAULT_MAP_RADIUS_KM, distance))), false);
                    });
                }
            }
        }

        /// <summary>
        /// Converts degrees to radians; for example, 180 gives π.
        /// </summary>
        public static double ToRadian(double val)
        {
            return (Math.PI / 180) * val;
        }

        /// <summary>
        /// Returns val2 minus val1 in radians, so the sign follows the argument order; the
        /// haversine term squares it anyway.
        /// </summary>
        public static double DiffRadian(double val1, double val2)
        {
            return ToRadian(val2) - ToRadian(val1);
        }

        /// <summary>
        /// Assigning a map also turns on its my-location button; SetElement, search and selection
        /// all expect this to be set first.
        /// </summary>
        public Map MapControl
        {
            get { return _map; }
            set
            {
                _map = value;
                if (value != null)
                {
                    _map.UiSettings.MyLocationButtonEnabled = true;
                }
            }
        }

        /// <summary>
        /// Only children with a position get a pin here, so the list can show elements that have no
        /// marker.
        /// </summary>
        private void AddPinsToMap(IEnumerable<BaseElement> elements)
        {
            foreach (var child in elements)
            {
                if (child.IsPositionPresent)
                {
                    var position = new Position(child.Latitude.Value, child.Longitude.Value);

                    var pin = new Pin()
                    {
                        Type = PinType.Place,
                        Position = position,
                        Label = child.Title,
                        Tag = child,
                    };
                    Pins?.Add(pin);
                }
            }
        }

        /// <summary>
        /// Each call appends another Info item bound to ShowDetailsCommand; SetElement calls it
        /// only when the element has detail info.
        /// </summary>
        private void AddToolbarItems()
        {
            var toolbarItems = Page.ToolbarItems;

            toolbarItems.Add(new ToolbarItem()
            {
                Command = ShowDetailsCommand,
                Icon = "toolbar_item_info.png",
                Text = "Info"
            });
        }
    }
}
