// Stand-in for ZXing.Net.Mobile(.Forms): the camera is a device; the host hands the scanner an image file (ScanFile),
// decoded with SkiaSharp and the real ZXing.Net reader. ZXingDefaultOverlay shows its top and bottom texts.
using System.Windows.Input;
using SkiaSharp;
using Xamarin.Forms;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool UseNativeScanning { get; set; }
        public int DelayBetweenAnalyzingFrames { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);

        public static readonly BindableProperty IsAnalyzingProperty =
            BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        public static readonly BindableProperty IsTorchOnProperty =
            BindableProperty.Create(nameof(IsTorchOn), typeof(bool), typeof(ZXingScannerView), false);

        public static readonly BindableProperty ScanResultCommandProperty =
            BindableProperty.Create(nameof(ScanResultCommand), typeof(ICommand), typeof(ZXingScannerView), null);

        public bool IsScanning
        {
            get { return (bool)GetValue(IsScanningProperty); }
            set { SetValue(IsScanningProperty, value); }
        }

        public bool IsAnalyzing
        {
            get { return (bool)GetValue(IsAnalyzingProperty); }
            set { SetValue(IsAnalyzingProperty, value); }
        }

        /// <summary>
        /// Only stored in this stub, so no torch is switched, whereas ZXing.Net.Mobile turns the
        /// device flashlight on and off with this property.
        /// </summary>
        public bool IsTorchOn
        {
            get { return (bool)GetValue(IsTorchOnProperty); }
            set { SetValue(IsTorchOnProperty, value); }
        }

        public ICommand ScanResultCommand
        {
            get { return (ICommand)GetValue(ScanResultCommandProperty); }
            set { SetValue(ScanResultCommandProperty, value); }
        }

        /// <summary>
        /// Never read in this stub, so UseNativeScanning and DelayBetweenAnalyzingFrames change
        /// nothing, unlike ZXing.Net.Mobile, where these options shape how camera frames are
        /// analyzed.
        /// </summary>
        public ZXing.Mobile.MobileBarcodeScanningOptions Options { get; set; }

        /// <summary>
        /// Stand-in only: the camera sees the image in the file at path. While scanning and analyzing, a code found in it
        /// is reported through ScanResultCommand on the calling thread; returns its text, or null.
        /// </summary>
        public string ScanFile(string path)
        {
            if (!IsScanning || !IsAnalyzing)
                return null;
            Result result;
            using (var image = SKBitmap.Decode(path))
            {
                if (image == null)
                    return null;
                using (var frame = new SKBitmap(new SKImageInfo(image.Width, image.Height, SKColorType.Rgba8888, SKAlphaType.Premul)))
                {
                    using (var canvas = new SKCanvas(frame))
                    {
                        canvas.Clear(SKColors.White);
                        canvas.DrawBitmap(image, 0, 0);
                    }
                    var reader = new BarcodeReaderGeneric();
                    reader.Options.TryHarder = true;
                    result = reader.Decode(new RGBLuminanceSource(frame.Bytes, frame.Width, frame.Height, RGBLuminanceSource.BitmapFormat.RGBA32));
                }
            }
            if (result == null)
                return null;
            if (ScanResultCommand?.CanExecute(result) == true)
                ScanResultCommand.Execute(result);
            return result.Text;
        }
    }

    public class ZXingDefaultOverlay : Grid
    {
        public static readonly BindableProperty TopTextProperty =
            BindableProperty.Create(nameof(TopText), typeof(string), typeof(ZXingDefaultOverlay), null, propertyChanged: (b, o, n) => ((ZXingDefaultOverlay)b).topLabel.Text = (string)n);

        public static readonly BindableProperty BottomTextProperty =
            BindableProperty.Create(nameof(BottomText), typeof(string), typeof(ZXingDefaultOverlay), null, propertyChanged: (b, o, n) => ((ZXingDefaultOverlay)b).bottomLabel.Text = (string)n);

        public static readonly BindableProperty ShowFlashButtonProperty =
            BindableProperty.Create(nameof(ShowFlashButton), typeof(bool), typeof(ZXingDefaultOverlay), false);

        readonly Label topLabel = new Label();
        readonly Label bottomLabel = new Label();

        public ZXingDefaultOverlay()
        {
            Children.Add(topLabel);
            Children.Add(bottomLabel);
            SetRow(bottomLabel, 1);
        }

        public string TopText
        {
            get { return (string)GetValue(TopTextProperty); }
            set { SetValue(TopTextProperty, value); }
        }

        public string BottomText
        {
            get { return (string)GetValue(BottomTextProperty); }
            set { SetValue(BottomTextProperty, value); }
        }

        /// <summary>
        /// Only stored in this stub, so no flash button is ever added, whereas the ZXing.Net.Mobile
        /// overlay shows one when this is true.
        /// </summary>
        public bool ShowFlashButton
        {
            get { return (bool)GetValue(ShowFlashButtonProperty); }
            set { SetValue(ShowFlashButtonProperty, value); }
        }
    }
}
