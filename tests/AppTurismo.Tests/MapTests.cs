/*
 * Exercises the map pages and the features tied to location: itinerary pins that are searched,
 * selected and opened; shuttle pins moved by a tracker polling a server; the QR scanner; beacon
 * zones; notifications; and showing the user with or without GPS. Navigation, MyMap and PinOf read
 * whatever page the last command left in the detail NavigationPage. Tracker updates and some page
 * pushes arrive on the main-thread queue after Send returns. Until and Pause therefore keep
 * calling Host.Idle while they wait, and Open waits for the expected page type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using AppTurismo.Controls;
using AppTurismo.Managers;
using AppTurismo.Model.Elements;
using AppTurismo.ViewModels;
using AppTurismo.Views;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xunit;
using ZXing;
using ZXing.Common;

namespace AppTurismo.Tests
{
    public class MapTests
    {
        /// <summary>
        /// Command line that puts the phone inside the zone the tests expect to have the id
        /// "piazza".
        /// </summary>
        const string Piazza = "beacon B9407F30-F5F8-466E-AFF9-25556B57FE6D 100 1";

        /// <summary>
        /// The casts throw if the main page is not a MasterDetailPage whose detail is a
        /// NavigationPage.
        /// </summary>
        static NavigationPage Navigation => (NavigationPage)((MasterDetailPage)Application.Current.MainPage).Detail;

        static Map MyMap => Navigation.CurrentPage.FindByName<Map>("MyMap");

        /// <summary>
        /// Single throws unless exactly one pin has the label, so shuttle labels must be unique.
        /// </summary>
        static Pin PinOf(string label) => MyMap.Pins.Single(p => p.Label == label);

        // Runs the main-thread queue (the tracker loop's updates) until done holds, for at most a few seconds.
        static void Until(Phone phone, Func<bool> done, int milliseconds = 8000)
        {
            // The 20 ms sleep gives the tracker thread time between queue runs. The final assert
            // fails the test if done is still false after the timeout.
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < milliseconds)
            {
                Thread.Sleep(20);
                phone.Host.Idle();
            }
            Assert.True(done());
        }

        [Fact]
        public void ItineraryMapSearchesSelectsCentresAndOpensItsStops()
        {
            using var phone = new Phone();
            Open<ListElementPage>(phone, "tap Gli itinerari");
            var page = Open<MapElementPage>(phone, "tap Dal mare al colle");
            var vm = (MapElementPageViewModel)page.BindingContext;
            Assert.Same(MyMap.Pins, vm.Pins);
            // The itinerary has three stops, which gives three pin lines on the screen.
            Assert.Equal(3, phone.Screen.Split('\n').Count(l => l.StartsWith("(pin ")));
            Assert.Contains("Tappa 3", phone.Screen);

            // The search hides the pins that do not match and shows "Nessun risultato" only when
            // no pin is left.
            phone.Send("type Cerca duomo");
            Assert.Contains("(pin Duomo di Fermo)", phone.Screen);
            Assert.DoesNotContain("Il porto", phone.Screen);
            Assert.DoesNotContain("Nessun risultato", phone.Screen);
            phone.Send("type Cerca zzz");
            Assert.Contains("Nessun risultato", phone.Screen);
            Assert.DoesNotContain("(pin ", phone.Screen);
            phone.Send("type Cerca ");

            // "pin" taps a pin. The pin becomes selected, the map centres on it, and the view
            // model's SelectedElement is the same object the buttons list shows.
            phone.Send("pin Duomo di Fermo");
            Assert.Contains("(pin Duomo di Fermo *selected*) 43.1611,13.7197", phone.Screen);
            Assert.Contains("(map centred on 43.1611,13.7197)", phone.Screen);
            Assert.Equal("Duomo di Fermo", vm.SelectedElement.Title);
            Assert.Same(vm.SelectedElement, Phone.Descendants(page).OfType<MapElementButtonsList>().Single().SelectedElement);

            phone.Send("tap Chiesa di San Giorgio");
            Assert.Contains("(pin Chiesa di San Giorgio *selected*)", phone.Screen);
            // Coordinates are printed with four decimals, so the stop's 43.184 shows as 43.1840.
            Assert.Contains("(map centred on 43.1840,13.7960)", phone.Screen);
            // Tapping a stop that is already selected opens its detail page. The first tap only
            // selected it.
            Opened(phone, "tap Chiesa di San Giorgio", "Chiesa di San Giorgio");

            phone.Send("back");
            phone.Send("pin Il porto");
            // The same two-tap rule holds for a pin: the second tap on Il porto opens its detail.
            Opened(phone, "pin Il porto", "Il porto");

            phone.Send("back");
            Open<DetailElementPage>(phone, "tap Info");
            Assert.Contains("Dal mare al colle", phone.Screen);
        }

        [Fact]
        public void ShuttlePinsFollowTheTrackerReuseItsLastFixesThenHideAndStopWithThePage()
        {
            using var phone = new Phone();
            var page = Open<LiveMapElementPage>(phone, "tap Le navette");
            var map = (LiveMapElement)((LiveMapElementPageViewModel)page.BindingContext).MyBaseElement;
            // A 300 delay lets several tracker updates fit inside the waits below.
            map.UpdateDelay = 300;
            Pin sea = PinOf("Navetta Mare"), centre = PinOf("Navetta Centro"), night = PinOf("Navetta Notturna");

            // Waits for the first fixes to show two shuttles, then for a later update to move
            // Navetta Mare within its latitude band.
            Until(phone, () => sea.IsVisible && centre.IsVisible);
            var first = sea.Position;
            Until(phone, () => !sea.Position.Equals(first));
            Assert.InRange(sea.Position.Latitude, 43.1789, 43.1871);
            Assert.False(night.IsVisible); // its last fix is older than MaxValidTimespan

            // With the server gone, the pins keep their last position for a while. They hide once
            // their fixes become too old.
            phone.Server.Dispose();
            Pause(phone, 350);
            var last = sea.Position;
            Pause(phone, 300);
            Assert.True(sea.IsVisible);
            Assert.Equal(last, sea.Position);
            Until(phone, () => !sea.IsVisible && !centre.IsVisible);

            phone.StartServer();
            Until(phone, () => sea.IsVisible);
            // Leaving the page stops the updates. After 400 ms to settle, the position stays
            // unchanged over the next 700.
            phone.Send("back");
            Pause(phone, 400);
            var left = sea.Position;
            Pause(phone, 700);
            Assert.Equal(left, sea.Position);
        }

        // The action bar's items on the last screen printed.
        static string Toolbar(string screen) => screen.Split('\n').Reverse().TakeWhile(l => !l.StartsWith("== ")).LastOrDefault(l => l.StartsWith("[toolbar]")) ?? "";

        // Sends the line, then waits for the page it opens (the replies may come after the screen printed).
        static T Open<T>(Phone phone, string line) where T : Page
        {
            phone.Send(line);
            Until(phone, () => Navigation.CurrentPage is T);
            // An empty command prints the screen again, so Screen shows the page that has just
            // arrived.
            phone.Send("");
            return (T)Navigation.CurrentPage;
        }

        static void Opened(Phone phone, string line, string title)
        {
            // Stops, scans, beacons and notifications all open a DetailWithGalleryElementPage. The
            // title is matched on its own line.
            Open<DetailWithGalleryElementPage>(phone, line);
            Assert.Contains("\n" + title + "\n", phone.Screen);
        }

        static void Pause(Phone phone, int milliseconds)
        {
            // Works like Until without a condition: the queue keeps running so changes that depend
            // on time can happen.
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                Thread.Sleep(20);
                phone.Host.Idle();
            }
        }

        // A PNG of the QR code of text, made as a camera would see a printed code.
        static string QrCode(string text)
        {
            // ZXing gives 240×240 BGRA pixels with a two-module quiet zone.
            var pixels = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = new EncodingOptions { Width = 240, Height = 240, Margin = 2 } }.Write(text);
            using var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888, SKAlphaType.Premul));
            // The bitmap uses the same Bgra8888 layout, so the raw bytes are copied across
            // unchanged.
            Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
            // A fresh Guid in the name keeps each code in its own temp file. The returned path is
            // what "scan" is given.
            var path = Path.Combine(Path.GetTempPath(), "appturismo-qr-" + Guid.NewGuid().ToString("N") + ".png");
            using (var data = bitmap.Encode(SKEncodedImageFormat.Png, 100))
                File.WriteAllBytes(path, data.ToArray());
            return path;
        }

        [Fact]
        public void QrCodeOfTheAppOpensItsElementAndAnyOtherCodeKeepsScanning()
        {
            using var phone = new Phone();
            Open<QrCodeScannerElementPage>(phone, "tap Scansiona");
            Assert.Contains("(camera)", phone.Screen);

            // A web address, a code with a different word after "ubi:", and a code naming an id
            // with no element are each reported as scanned but leave the scanner open. Until waits
            // for IsAnalyzing to come back before the next scan.
            foreach (var other in new[] { "https://www.fermano.example/", "ubi:altra/detailgallery/poi_1", "ubi:test/detailgallery/poi_999" })
            {
                Assert.Contains("[scan] " + other, phone.Send("scan " + QrCode(other)));
                Assert.IsType<QrCodeScannerElementPage>(Navigation.CurrentPage);
                Assert.Contains("(camera)", phone.Screen);
                Until(phone, () => ((QrCodeScannerElementPageViewModel)Navigation.CurrentPage.BindingContext).IsAnalyzing);
            }

            // A code of this app naming a known id opens that element's detail.
            Opened(phone, "scan " + QrCode("ubi:test/detailgallery/poi_1"), "Chiesa di San Giorgio");
        }

        [Fact]
        public void BeaconZoneAddsTheBeaconItemThatOpensItsContentUntilTheZoneIsLeft()
        {
            using var phone = new Phone();
            Assert.DoesNotContain("Beacon", Toolbar(phone.Screen));

            // Entering the zone sets CurrentLocationElement and adds the Beacon item, which stays
            // on other pages too.
            Assert.Contains("Beacon", Toolbar(phone.Send(Piazza)));
            Assert.Equal("piazza", AppManager.Instance.CurrentLocationElement.Id);
            Open<ListElementPage>(phone, "tap Gli eventi");
            Assert.Contains("Beacon", Toolbar(phone.Screen));

            Opened(phone, "tap Beacon", "Benvenuti in piazza");
            Assert.Contains("(image beacon_piazza.jpg)", phone.Screen);
            Assert.Contains("Museo del Mare", phone.Screen);
            Assert.Contains("nel cuore di Porto San Giorgio", phone.Screen);
            var depth = Navigation.Navigation.NavigationStack.Count;
            // The zone's page is already shown, so the navigation stack keeps the same depth.
            phone.Send("tap Beacon"); // already on the zone's page: nothing more opens
            Assert.Equal(depth, Navigation.Navigation.NavigationStack.Count);

            // "beacon none" leaves the zone, which clears the location element and removes the
            // item.
            Assert.DoesNotContain("Beacon", Toolbar(phone.Send("beacon none")));
            Assert.Null(AppManager.Instance.CurrentLocationElement);
        }

        [Fact]
        public void NotificationOpensItsZoneAfterTheRootPageAtStartAndAtOnceLater()
        {
            // The variable makes the app start as if opened from a notification for the piazza
            // zone. The finally block clears it so later tests start normally.
            Environment.SetEnvironmentVariable("APPTURISMO_NOTIFICATION", "piazza");
            try
            {
                using var phone = new Phone();
                Opened(phone, "", "Benvenuti in piazza");
                // The zone page is pushed on top of the home page, not in its place, which leaves
                // two pages on the stack.
                Assert.IsType<HomeElementPage>(Navigation.Navigation.NavigationStack[0]);
                Assert.Equal(2, Navigation.Navigation.NavigationStack.Count);

                phone.Send("back");
                Assert.IsType<HomeElementPage>(Navigation.CurrentPage);
                // A notification naming an unknown zone leaves home as it is. A known one opens
                // its page at once.
                phone.Send("notification nessuna");
                Assert.IsType<HomeElementPage>(Navigation.CurrentPage);
                Opened(phone, "notification piazza", "Benvenuti in piazza");
            }
            finally
            {
                Environment.SetEnvironmentVariable("APPTURISMO_NOTIFICATION", null);
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("43.1800,13.7900")]
        public void MapShowsTheUserOnlyWhenLocationIsGrantedAndWorksWithout(string gps)
        {
            // With null, location is treated as not granted. With coordinates, location is granted
            // at that point.
            Environment.SetEnvironmentVariable("APPTURISMO_GPS", gps);
            try
            {
                using var phone = new Phone();
                Open<ListElementPage>(phone, "tap Gli itinerari");
                Open<MapElementPage>(phone, "tap Dal mare al colle");
                Assert.Equal(gps != null, MyMap.IsShowingUser);
                Assert.Equal(gps != null, phone.Screen.Contains("(my location " + gps + ")"));
                Assert.Contains("(pin Il porto)", phone.Screen);
                // Selecting a pin works the same whether or not the user is shown.
                Assert.Contains("(pin Duomo di Fermo *selected*)", phone.Send("pin Duomo di Fermo"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("APPTURISMO_GPS", null);
            }
        }
    }
}
