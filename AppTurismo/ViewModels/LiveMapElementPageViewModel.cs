/*
 * Shows a live map for a LiveMapElement. Each child element that has a position or an Id becomes a
 * pin, and pins of Id type "moving" follow GPS tracker positions. SetElement stores the children
 * and then, on the main thread, centres the map, may add an Info toolbar button, and builds the
 * pins. StartUpdatingPositions runs a background loop that first hides the moving pins, then
 * repeatedly fetches tracker positions from AppManager and moves each matching pin on the main
 * thread. StopUpdatingPositions clears the flag that loop checks. CenterMapOn needs MapControl to
 * be set beforehand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading.Tasks;
using AppTurismo.Managers;
using AppTurismo.Model;
using AppTurismo.Model.Elements;
using AppTurismo.ServerAdapters.GpsTrackers;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using MapSpan = Xamarin.Forms.GoogleMaps.MapSpan;

namespace AppTurismo.ViewModels
{
    public class LiveMapElementPageViewModel : BaseElementPageViewModel
    {
        #region Properties
        /// <summary>
        /// Backing field for ChildElements, which raises change notification through SetProperty.
        /// </summary>
        private IEnumerable<BaseElement> _childElements;

        /// <summary>
        /// Pins is not created in this class; AddPinsToMap adds to it only when it is non-null,
        /// while the update loop and HideAllPositions enumerate it directly.
        /// </summary>
        public ObservableCollection<Pin> Pins { get; set; }
        public DelegateCommand<PinClickedEventArgs> PinTappedCommand { get; set; }
        public DelegateCommand ShowDetailsCommand { get; set; }
        public IEnumerable<BaseElement> ChildElements
        {
            get => _childElements;
            set => SetProperty(ref _childElements, value);
        }

        /// <summary>
        /// Radius in kilometres that CenterMapOn uses when the element gives no MapRadius.
        /// </summary>
        private double DEFAULT_MAP_RADIUS_KM = 25;
        /// <summary>
        /// Map control supplied through MapControl; while it is null, CenterMapOn returns without
        /// moving anything.
        /// </summary>
        private Map _map;

        #endregion Properties

        #region Constructors
        public LiveMapElementPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IEventAggregator eventAggregator)
            : base(navigationService, dialogService, eventAggregator)
        {
            // The tap handler is an empty method, so tapping a pin runs no code in this view
            // model.
            PinTappedCommand = new DelegateCommand<PinClickedEventArgs>((ev) => { PinTappedAction(ev); });
            ShowDetailsCommand = new DelegateCommand(() => { ShowDetailsPage(); });
        }
        #endregion Constructors

        /// <summary>
        /// Passes the current element under the key "element" to DetailElementPage; the navigation
        /// task is started but not awaited.
        /// </summary>
        private void ShowDetailsPage()
        {
            if (MyBaseElement != null)
            {
                var nav = new NavigationParameters();
                nav.Add("element", MyBaseElement);
                _navigationService.NavigateAsync("DetailElementPage", nav);
            }
        }

        private void PinTappedAction(PinClickedEventArgs ev) { }

        /// <summary>
        /// Only a LiveMapElement gets its children and pins shown; any other element type just goes
        /// through the base handling.
        /// </summary>
        protected override void SetElement(BaseElement element)
        {
            base.SetElement(element);
            if (element is LiveMapElement mElement)
            {
                ChildElements = mElement.ChildElements;
                // Centring the map, changing the toolbar and building pins touch UI objects, so
                // they are posted to the main thread and run after this method returns.
                Device.BeginInvokeOnMainThread(() =>
                {
                    CenterMapOn(element.Latitude, element.Longitude, mElement.MapRadius);
                    if (mElement.HasDetailInfo)
                        AddToolbarItems();
                    AddPinsToMap(ChildElements);
                });
            }
        }

        /// <summary>
        /// A null radius falls back to 25 km; for example, radius 3 shows a region about 3 km
        /// around the point. If either coordinate is missing, the map is left where it is.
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
        }

        /// <summary>
        /// Assigning a map also turns on its my-location button; assigning null only clears the
        /// reference.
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
        /// Each call appends another Info item bound to ShowDetailsCommand, so it is called only
        /// when the element has detail info.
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

        /// <summary>
        /// Loop flag: StartUpdatingPositions sets it and StopUpdatingPositions clears it.
        /// </summary>
        private bool IsUpdatingPositions { get; set; }

        /// <summary>
        /// Each call creates a new Random and starts a new background loop, replacing the stored
        /// updateTask reference. Until an element is set, the loop polls every 100 ms. After that
        /// it waits UpdateDelay milliseconds between fetches, with a minimum of 100: an UpdateDelay
        /// of 50 gives 100, and 2000 gives 2000.
        /// </summary>
        public void StartUpdatingPositions()
        {
            random = new Random();
            IsUpdatingPositions = true;
            updateTask = Task.Run(async () =>
            {
                HideAllPositions();
                while (IsUpdatingPositions)
                {
                    if (MyBaseElement == null)
                        await Task.Delay(100);
                    else
                    {
                        await UpdatePositions();
                        // The cast assumes the current element is a LiveMapElement, as SetElement
                        // handles.
                        await Task.Delay(Math.Max((MyBaseElement as LiveMapElement).UpdateDelay, 100));
                    }
                }
            });
        }

        /// <summary>
        /// Created by StartUpdatingPositions, so RandomizePosition must run after that call.
        /// </summary>
        private Random random;
        /// <summary>
        /// Shifts each coordinate by a value in [-0.005, 0.005) degrees; for example, latitude 40.0
        /// with NextDouble 0.8 becomes 40.0 + 0.3 × 0.01 = 40.003.
        /// </summary>
        private Xamarin.Forms.GoogleMaps.Position RandomizePosition(double latitude, double longitude)
        {
            latitude = latitude + (random.NextDouble() - 0.5) * 0.01;
            longitude = longitude + (random.NextDouble() - 0.5) * 0.01;

            return new Xamarin.Forms.GoogleMaps.Position(latitude, longitude);
        }

        /// <summary>
        /// A null fetch reuses lastPositions while retries is below MaxRetries. With MaxRetries 3,
        /// three null fetches in a row keep the last known positions, and the fourth leaves
        /// positions null, which hides every moving pin. A successful fetch is stored and resets
        /// the counter.
        /// </summary>
        private async Task UpdatePositions()
        {
            var positions = await AppManager.Instance.GetTrackerPositions();
            if (positions == null)
            {
                if ((MyBaseElement as LiveMapElement).MaxRetries > retries)
                {
                    retries++;
                    positions = lastPositions;
                }
            }
            else
            {
                lastPositions = positions;
                retries = 0;
            }

            // Runs on the background loop; each moving pin is changed inside its own main-thread
            // callback, which captures that iteration's pin and element.
            foreach (var pin in Pins)
            {
                if (pin.Tag is BaseElement el && el.Id != null && el.Id.Type == "moving")
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Visibility is decided first, and the position changes only for visible
                        // pins, so hidden pins keep their last position.
                        pin.IsVisible = GetPinPresent(el.Id, positions);
                        if (pin.IsVisible)
                        {
                            pin.Position = GetPinPosition(el.Id, positions);
                        }
                    });
            }
        }

        /// <summary>
        /// lastPositions holds the latest non-null fetch, and retries counts consecutive null
        /// fetches since then.
        /// </summary>
        private List<Positions> lastPositions;
        private int retries;
        private System.Threading.Tasks.Task updateTask;

        /// <summary>
        /// A pin matches a tracker entry when DeviceId, turned into a string, equals the element
        /// Id's Id text; a null list means no pin is present.
        /// </summary>
        private bool GetPinPresent(ElementId id, List<Positions> positions)
        {
            if (positions == null) return false;
            foreach (var pos in positions)
                if (pos.DeviceId.ToString() == id.Id)
                    return true;
            return false;
        }

        /// <summary>
        /// Returns the first matching tracker's coordinates, or (0, 0) when the list is null or
        /// nothing matches; callers use it only after GetPinPresent returned true.
        /// </summary>
        private Xamarin.Forms.GoogleMaps.Position GetPinPosition(ElementId id, List<Positions> positions)
        {
            if (positions == null)
                return new Xamarin.Forms.GoogleMaps.Position(0, 0);
            foreach (var pos in positions)
                if (pos.DeviceId.ToString() == id.Id)
                    return new Xamarin.Forms.GoogleMaps.Position(pos.Latitude, pos.Longitude);
            return new Xamarin.Forms.GoogleMaps.Position(0, 0);
        }

        /// <summary>
        /// Called once at the start of the loop, so moving pins stay hidden until the first
        /// successful match.
        /// </summary>
        private void HideAllPositions()
        {
            foreach (var pin in Pins)
            {
                if (pin.Tag is BaseElement el && el.Id != null && el.Id.Type == "moving")
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        pin.IsVisible = false;
                    });
            }
        }

        /// <summary>
        /// Does not cancel the task: the loop ends only after its current fetch and delay complete.
        /// </summary>
        public void StopUpdatingPositions()
        {
            IsUpdatingPositions = false;
        }

        private void AddPinsToMap(IEnumerable<BaseElement> elements)
        {
            foreach (var child in elements)
            {
                if (child.IsPositionPresent || child.Id != null)
                {
                    Xamarin.Forms.GoogleMaps.Position position;
                    if (child.IsPositionPresent)
                        position = new Xamarin.Forms.GoogleMaps.Position(child.Latitude.Value, child.Longitude.Value);
                    else
                        position = new Xamarin.Forms.GoogleMaps.Position(0, 0);

                    var pin = new Pin()
                    {
                        Type = PinType.Place,
                        Position = position,
                        Label = child.Title,
                        Tag = child,
                        IsVisible = child.IsPositionPresent
                    };
                    if (child.Id != null && child.Id.Type == "moving")
                    {
                        pin.Type = PinType.Generic;
                        pin.InfoWindowAnchor = new Point(0.5, 0.5);
                    }
                    if (!string.IsNullOrEmpty(child.Icon))
                    {
                        if (child.Icon.StartsWith("resource://"))
                        {
                            try
                            {
                                var stream = typeof(LiveMapElementPageViewModel).GetTypeInfo().Assembly.GetManifestResourceStream(child.Icon.Replace("resource://", ""));
                                if (stream != null)
                                    pin.Icon = BitmapDescriptorFactory.FromStream(stream);
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            try
                            {
                                pin.Icon = BitmapDescriptorFactory.FromBundle(child.Icon);
                            }
                            catch
                            {
                            }
                        }
                    }
                    Pins?.Add(pin);
                }
            }
        }
    }
}
