// Stand-in for Xamarin.Forms.GoogleMaps: a Map view holding its pins, selected pin and visible region; there is no map drawn,
// the host reports pin and info-window clicks through SendPinClicked / SendInfoWindowClicked.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace Xamarin.Forms.GoogleMaps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct Distance
    {
        Distance(double kilometers)
        {
            Kilometers = kilometers;
        }

        public double Kilometers { get; }

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers);
    }

    public sealed class MapSpan
    {
        MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }
        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }

    public sealed class MapStyle
    {
        MapStyle(string json)
        {
            JsonStyle = json;
        }

        public string JsonStyle { get; }

        public static MapStyle FromJson(string json) => new MapStyle(json);
    }

    public sealed class UiSettings
    {
        public bool MyLocationButtonEnabled { get; set; }
    }

    public enum MapType
    {
        Street
    }

    public enum PinType
    {
        Generic,
        Place
    }

    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(string bundleName, byte[] data)
        {
            BundleName = bundleName;
            Data = data;
        }

        public string BundleName { get; }
        public byte[] Data { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBundle(string bundleName) => new BitmapDescriptor(bundleName, null);

        public static BitmapDescriptor FromStream(Stream stream)
        {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            return new BitmapDescriptor(null, buffer.ToArray());
        }
    }

    public class Pin
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public object Tag { get; set; }
        public bool IsVisible { get; set; } = true;
        public Point InfoWindowAnchor { get; set; } = new Point(0.5, 0);
        public BitmapDescriptor Icon { get; set; }
    }

    public class PinClickedEventArgs : EventArgs
    {
        public PinClickedEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }
        public bool Handled { get; set; }
    }

    public class InfoWindowClickedEventArgs : EventArgs
    {
        public InfoWindowClickedEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }
    }

    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty MyLocationEnabledProperty =
            BindableProperty.Create(nameof(MyLocationEnabled), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty SelectedPinProperty =
            BindableProperty.Create(nameof(SelectedPin), typeof(Pin), typeof(Map), null, BindingMode.TwoWay);

        public static readonly BindableProperty MapStyleProperty =
            BindableProperty.Create(nameof(MapStyle), typeof(MapStyle), typeof(Map), null);

        readonly ObservableCollection<Pin> pins = new ObservableCollection<Pin>();

        public event EventHandler<PinClickedEventArgs> PinClicked;

        public event EventHandler<InfoWindowClickedEventArgs> InfoWindowClicked;

        /// <summary>The pins on the map; an ObservableCollection that the BindingPinsBehavior hands to the view-model.</summary>
        public IList<Pin> Pins => pins;

        public UiSettings UiSettings { get; } = new UiSettings();

        public MapSpan VisibleRegion { get; private set; }

        public MapType MapType
        {
            get { return (MapType)GetValue(MapTypeProperty); }
            set { SetValue(MapTypeProperty, value); }
        }

        public bool IsShowingUser
        {
            get { return (bool)GetValue(IsShowingUserProperty); }
            set { SetValue(IsShowingUserProperty, value); }
        }

        public bool MyLocationEnabled
        {
            get { return (bool)GetValue(MyLocationEnabledProperty); }
            set { SetValue(MyLocationEnabledProperty, value); }
        }

        /// <summary>
        /// Setting it only stores the pin here; in Xamarin.Forms.GoogleMaps selecting a pin also
        /// opens its info window on the map.
        /// </summary>
        public Pin SelectedPin
        {
            get { return (Pin)GetValue(SelectedPinProperty); }
            set { SetValue(SelectedPinProperty, value); }
        }

        public MapStyle MapStyle
        {
            get { return (MapStyle)GetValue(MapStyleProperty); }
            set { SetValue(MapStyleProperty, value); }
        }

        public void MoveToRegion(MapSpan mapSpan, bool animate = true)
        {
            // The span becomes VisibleRegion at once and animate is ignored; in
            // Xamarin.Forms.GoogleMaps the renderer sets VisibleRegion only after the camera has
            // moved, to the area actually on screen.
            VisibleRegion = mapSpan;
            OnPropertyChanged(nameof(VisibleRegion));
        }

        /// <summary>
        /// Stand-in only: the user taps a visible pin; unless a handler marks it handled, the map does what Google Maps does
        /// on a marker click: the pin becomes selected and the camera moves onto it.
        /// </summary>
        public void SendPinClicked(Pin pin)
        {
            if (pin == null || !pin.IsVisible || !pins.Contains(pin))
                return;
            var args = new PinClickedEventArgs(pin);
            PinClicked?.Invoke(this, args);
            if (!args.Handled)
            {
                SelectedPin = pin;
                // Where no region was ever set, this stub gives the pin a 1 km radius, while
                // Google Maps centres the camera on a clicked marker and keeps its current zoom.
                MoveToRegion(MapSpan.FromCenterAndRadius(pin.Position, VisibleRegion?.Radius ?? Distance.FromKilometers(1)));
            }
        }

        /// <summary>Stand-in only: the user taps the info window of a pin.</summary>
        public void SendInfoWindowClicked(Pin pin)
        {
            if (pin != null && pins.Contains(pin))
                InfoWindowClicked?.Invoke(this, new InfoWindowClickedEventArgs(pin));
        }
    }
}
