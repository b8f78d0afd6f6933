// Stand-in for Xamarin.FFImageLoading(.Forms): CachedImage finds its source image (file, APPTURISMO_IMAGES folder or embedded resource),
// reads its real size from the PNG/JPEG header and reports it on the main thread through Success / SuccessCommand.
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using FFImageLoading.Args;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Work
{
    /// <summary>
    /// Loads the image as soon as Source is set, then posts Success and SuccessCommand to the main
    /// thread only if Source has not changed since. Aspect, ErrorPlaceholder and the downsample
    /// settings are only stored here, so the reported size is never reduced by DownsampleWidth as
    /// it is in FFImageLoading.
    /// </summary>
    public class ImageInformation
    {
        public int CurrentWidth { get; internal set; }
        public int CurrentHeight { get; internal set; }
    }
}

namespace FFImageLoading.Args
{
    public class SuccessEventArgs : EventArgs
    {
        public SuccessEventArgs(ImageInformation imageInformation)
        {
            ImageInformation = imageInformation;
        }

        public ImageInformation ImageInformation { get; }
    }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), null, propertyChanged: (b, o, n) => ((CachedImage)b).Load());

        public static readonly BindableProperty AspectProperty =
            BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);

        public static readonly BindableProperty ErrorPlaceholderProperty =
            BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage), null);

        public static readonly BindableProperty DownsampleWidthProperty =
            BindableProperty.Create(nameof(DownsampleWidth), typeof(double), typeof(CachedImage), 0d);

        public static readonly BindableProperty DownsampleUseDipUnitsProperty =
            BindableProperty.Create(nameof(DownsampleUseDipUnits), typeof(bool), typeof(CachedImage), false);

        public static readonly BindableProperty SuccessCommandProperty =
            BindableProperty.Create(nameof(SuccessCommand), typeof(ICommand), typeof(CachedImage), null);

        public event EventHandler<SuccessEventArgs> Success;

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public Aspect Aspect
        {
            get { return (Aspect)GetValue(AspectProperty); }
            set { SetValue(AspectProperty, value); }
        }

        public ImageSource ErrorPlaceholder
        {
            get { return (ImageSource)GetValue(ErrorPlaceholderProperty); }
            set { SetValue(ErrorPlaceholderProperty, value); }
        }

        public double DownsampleWidth
        {
            get { return (double)GetValue(DownsampleWidthProperty); }
            set { SetValue(DownsampleWidthProperty, value); }
        }

        public bool DownsampleUseDipUnits
        {
            get { return (bool)GetValue(DownsampleUseDipUnitsProperty); }
            set { SetValue(DownsampleUseDipUnitsProperty, value); }
        }

        public ICommand SuccessCommand
        {
            get { return (ICommand)GetValue(SuccessCommandProperty); }
            set { SetValue(SuccessCommandProperty, value); }
        }

        void Load()
        {
            var source = Source;
            ImageInformation info;
            using (var stream = Open(source))
                if (stream == null || (info = ImageHeader.ReadSize(stream)) == null)
                    return;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Source != source)
                    return;
                var args = new SuccessEventArgs(info);
                Success?.Invoke(this, args);
                if (SuccessCommand?.CanExecute(args) == true)
                    SuccessCommand.Execute(args);
            });
        }

        static Stream Open(ImageSource source)
        {
            string name = (source as FileImageSource)?.File;
            var uri = (source as UriImageSource)?.Uri;
            if (uri != null && uri.Scheme == "resource")
            {
                var resource = uri.OriginalString.Substring("resource://".Length);
                return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                    .Select(a => a.GetManifestResourceStream(resource)).FirstOrDefault(s => s != null);
            }
            if (uri != null && uri.IsFile)
                name = uri.LocalPath;
            // An http or https UriImageSource arrives here with no name and gets null, so no
            // Success is raised, unlike FFImageLoading, which downloads such images.
            if (string.IsNullOrWhiteSpace(name))
                return null;
            var folders = new[] { "", Directory.GetCurrentDirectory(), Environment.GetEnvironmentVariable("APPTURISMO_IMAGES") };
            var names = Path.HasExtension(name) ? new[] { name } : new[] { name, name + ".png", name + ".jpg" };
            var path = folders.Where(f => f != null).SelectMany(f => names.Select(n => Path.Combine(f, n))).FirstOrDefault(File.Exists);
            return path == null ? null : File.OpenRead(path);
        }
    }
}
