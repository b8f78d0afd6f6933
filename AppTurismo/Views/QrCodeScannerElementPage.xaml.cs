/*
 * Shows a camera QR scanner that exists only while the page is visible: OnAppearing builds a fresh
 * ZXing scanner view and OnDisappearing tears it down. Both steps queue their work on the main
 * thread, and CreateScanner queues the release before the creation, so any old scanner is removed
 * before the new one is added. The scanner's scanning flags and result command are bound by name
 * to the page's view model, which also gets a reference back to this page.
 */
using AppTurismo.ViewModels;
using Xamarin.Forms;
using AppTurismo.Controls;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using ZXing.Net.Mobile.Forms;
using ZXing.Mobile;

namespace AppTurismo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class QrCodeScannerElementPage : ContentPage
	{
        ZXingScannerView scanner;

		public QrCodeScannerElementPage ()
		{
            InitializeComponent();
            // The XAML must set a BaseElementPageViewModel as the BindingContext, or this cast
            // fails when the page is built.
            var viewModel = (BaseElementPageViewModel)BindingContext;
            viewModel.Page = this;
            On<iOS>().SetUseSafeArea(true);
		}

        protected override void OnDisappearing()
        {
            // Release the camera, must be done on the main thread
            ReleaseScanner();

            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // We need the camera to start working on the main thread
            CreateScanner();
        }

        void CreateScanner()
        {
            // Remove a previous scanner instance
            ReleaseScanner();
            // Create new instance of the scanner
            Device.BeginInvokeOnMainThread(() =>
            {
                // The IsScanning and IsAnalyzing values set here hold only until the bindings
                // below replace them with the view model's values; frames are analysed at most
                // once every 500 ms.
                scanner = new ZXingScannerView()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    AutomationId = "zxingScannerView",
                    IsScanning = true,
                    IsAnalyzing = true,
                    Options = new ZXing.Mobile.MobileBarcodeScanningOptions()
                    {
                        UseNativeScanning = true,
                        DelayBetweenAnalyzingFrames = 500
                    }
                };

                // The bindings resolve against the page's BindingContext, which the scanner
                // inherits once it is added to cameraGrid.
                scanner.SetBinding(ZXingScannerView.IsScanningProperty, "IsScanning");
                scanner.SetBinding(ZXingScannerView.IsAnalyzingProperty, "IsAnalyzing");
                scanner.SetBinding(ZXingScannerView.ScanResultCommandProperty, "QRScanResultCommand");
                cameraGrid.Children.Add(scanner);
                // The newly added scanner lands on top of the grid, so the overlay is raised back
                // above the camera view.
                cameraGrid.RaiseChild(scannerOverlay);
            });
        }

        void ReleaseScanner()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The null check and the reset to null make repeated releases do nothing.
                if (scanner != null)
                {
                    scanner.IsTorchOn = false;
                    scanner.IsAnalyzing = false;
                    scanner.IsScanning = false;
                    scanner.IsVisible = false;
                    scanner.RemoveBinding(ZXingScannerView.IsScanningProperty);
                    scanner.RemoveBinding(ZXingScannerView.IsAnalyzingProperty);
                    scanner.RemoveBinding(ZXingScannerView.ScanResultCommandProperty);
                    cameraGrid.Children.Remove(scanner);
                    scanner = null;
                }
            });
        }
	}
}
