/*
 * Extends the detail page with a header image carousel and extra actions for AR, VR, video,
 * booking and sensorial profiles. Its SetElement first runs the base version, which sets
 * HasGallery. A private overload then builds the carousel items, picks the header height and sets
 * each availability flag before refreshing the matching commands. The carousel shares
 * GalleryPosition with OpenImageViewer, which opens the image at that position in ImageViewerPage.
 */
namespace AppTurismo.ViewModels
{
    using Prism.Commands;
    using Prism.Events;
    using Prism.Navigation;
    using Prism.Services;
    using AppTurismo.Managers;
    using AppTurismo.Model;
    using AppTurismo.Model.Elements;
    using Plugin.ExternalMaps;
    using AppTurismo.Utility;
    using System.Collections.Generic;
    using System.Linq;
    using Xamarin.Forms;
    using ElementGalleryItemWrapper = AppTurismo.ViewModels.DetailElementGalleryPageViewModel.ElementGalleryItemWrapper;

    public class DetailWithGalleryElementPageViewModel : DetailElementPageViewModel
    {
        private IEnumerable<ElementGalleryItemWrapper> _galleryItems;
        private int _galleryPosition;
        private bool _hasNavigation;
        private bool _hasBooking;
        private string _bookingUrl;
        private int _availablePlaces;
        private bool _hasAR;
        private bool _hasVR;
        private bool _hasVideo;
        private bool _hasSensorialProfiles;

        public DelegateCommand OpenARCommand { get; set; }
        public DelegateCommand OpenVRCommand { get; set; }
        public DelegateCommand OpenVideoCommand { get; set; }
        public DelegateCommand OpenBookingSiteCommand { get; set; }
        public DelegateCommand OpenImageViewerCommand { get; set; }
        public DelegateCommand OpenSensorialProfilesCommand { get; set; }

        #region Variabili galleria immagini e grandezza area in alto

        /// <summary>
        /// Base height in the reference layout, rescaled for the device when a gallery exists.
        /// </summary>
        private double DefaultHeaderCarouselHeight = 320;  // Default image area heiht
        /// <summary>
        /// Starts true; SetElement sets it from the gallery size.
        /// </summary>
        private bool _hasMultipleImages = true;
        private double _headerCarouselHeight = 320;
        public bool HasMultipleImages
        {
            get { return _hasMultipleImages; }
            set { SetProperty(ref _hasMultipleImages, value); }
        }
        public IEnumerable<ElementGalleryItemWrapper> GalleryItems
        {
            get { return _galleryItems; }
            set { SetProperty(ref _galleryItems, value); }
        }

        public int GalleryPosition
        {
            get { return _galleryPosition; }
            set { SetProperty(ref _galleryPosition, value); }
        }

        public bool HasNavigation
        {
            get { return _hasNavigation; }
            set { SetProperty(ref _hasNavigation, value); }
        }

        public bool HasBooking
        {
            get { return _hasBooking; }
            set { SetProperty(ref _hasBooking, value); }
        }

        public string BookingUrl
        {
            get { return _bookingUrl; }
            set { SetProperty(ref _bookingUrl, value); }
        }

        public int AvailablePlaces
        {
            get { return _availablePlaces; }
            set { SetProperty(ref _availablePlaces, value); }
        }

        public bool HasAR
        {
            get { return _hasAR; }
            set { SetProperty(ref _hasAR, value); }
        }

        public bool HasVR
        {
            get { return _hasVR; }
            set { SetProperty(ref _hasVR, value); }
        }

        public bool HasVideo
        {
            get { return _hasVideo; }
            set { SetProperty(ref _hasVideo, value); }
        }

        public bool HasSensorialProfiles
        {
            get { return _hasSensorialProfiles; }
            set { SetProperty(ref _hasSensorialProfiles, value); }
        }

        public double HeaderCarouselHeight
        {
            get { return _headerCarouselHeight; }
            set { SetProperty(ref _headerCarouselHeight, value); }
        }

        #endregion

        public DetailWithGalleryElementPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IEventAggregator eventAggregator)
            : base(navigationService, dialogService, eventAggregator)
        {
            // These commands read ids from MyBaseElement cast to DetailElement and navigate
            // through AppManager; each is guarded by a flag that SetElement sets.
            OpenARCommand = new DelegateCommand(async () =>
            {
                await AppManager.Instance.NavigateToPage(navigationService, (MyBaseElement as DetailElement).ARElementId);
            }, () => HasAR);

            OpenVRCommand = new DelegateCommand(async () =>
            {
                await AppManager.Instance.NavigateToPage(navigationService, (MyBaseElement as DetailElement).VRElementId);
            }, () => HasVR);

            // BookingUrl is turned into a Uri and opened externally; HasBooking is true only for a
            // non-empty BookingUrl.
            OpenBookingSiteCommand = new DelegateCommand(() =>
            {
                Device.OpenUri(new System.Uri(BookingUrl));
            }, () => HasBooking);

            // Navigates to the page that AppManager maps to the video element's id, passing the
            // video element as the "element" parameter.
            OpenVideoCommand = new DelegateCommand(async () =>
            {
                var p = new NavigationParameters();
                p.Add("element", (MyBaseElement as DetailElement).VideoElement);
                await navigationService.NavigateAsync(AppManager.Instance.GetElementPage((MyBaseElement as DetailElement).VideoElement.Id), p);
            }, () => HasVideo);

            // Builds an id of type "sensorialprofile" that reuses the current element's Id value,
            // so the profile page is looked up by the same key.
            OpenSensorialProfilesCommand = new DelegateCommand(async () =>
            {
                var elementId = new ElementId("sensorialprofile", MyBaseElement.Id.Id);

                await AppManager.Instance.NavigateToPage(navigationService, elementId);
            }, () => HasSensorialProfiles);

            OpenImageViewerCommand = new DelegateCommand(OpenImageViewer);
        }

        /// <summary>
        /// Because the argument's static type is DetailElement, C# picks the private overload below
        /// instead of recursing into this method; a non-detail element becomes null there and is
        /// ignored.
        /// </summary>
        protected override void SetElement(BaseElement element)
        {
            base.SetElement(element);

            SetElement(element as DetailElement);
        }

        /// <summary>
        /// Depends on the base SetElement having run first, since it reads HasGallery, which is set
        /// there.
        /// </summary>
        private void SetElement(DetailElement element)
        {
            if (element == null)
                return;

            // La galleria immagini ha più di una immagine (mostro eventuali tasti indietro/avanti)
            HasMultipleImages = HasGallery && element.Gallery.Count > 1;

            // HasMultipleImages above is true only with two or more images; for example, one image
            // gives false. When a gallery exists, the items are rebuilt and the position is reset
            // to the first slide.
            if (HasGallery)
            {
                var list = new List<ElementGalleryItemWrapper>();
                foreach (var item in element.Gallery)
                    list.Add(new ElementGalleryItemWrapper(item, OpenImageViewer));
                GalleryItems = list;
                GalleryPosition = 0;

                // Normal screen resolution: 1024 x 768 ==> re_scale
                HeaderCarouselHeight = ScreenSize.GetProportionalHeight(1024, 768, DefaultHeaderCarouselHeight);
            }
            else
            {
                // Without a gallery, the carousel still gets one placeholder item with an empty
                // image, which OpenImageViewer skips because the name is empty.
                GalleryItems = new List<ElementGalleryItemWrapper>() { new ElementGalleryItemWrapper( 
                    new ElementGalleryItem() { Image = "", Caption = "", Subtitle = "" },  OpenImageViewer)
                };
                GalleryPosition = 0;

                // Se non ho nessuna immagine ma solo il fiore (punto GPS) allora riduco a 64
                HeaderCarouselHeight = 64;
            }

            // The flags are set before the RaiseCanExecuteChanged calls below so that each command
            // re-reads the new values.
            HasAR = element.ARElementId != null;
            HasVR = element.VRElementId != null;
            HasBooking = !string.IsNullOrEmpty(element.BookingUrl);
            BookingUrl = element.BookingUrl;
            AvailablePlaces = element.AvailablePlaces;
            HasVideo = element.VideoElement != null;
            HasNavigation = element.IsPositionPresent;
            HasSensorialProfiles = element.HasSensorialProfile;

            OpenARCommand.RaiseCanExecuteChanged();
            OpenVRCommand.RaiseCanExecuteChanged();
            OpenVideoCommand.RaiseCanExecuteChanged();
            OpenBookingSiteCommand.RaiseCanExecuteChanged();
            OpenSensorialProfilesCommand.RaiseCanExecuteChanged();
        }

        private void OpenImageViewer()
        {
            try
            {
                var imgName = _galleryItems.ToArray()[_galleryPosition].Item.Image;

                if (string.IsNullOrEmpty(imgName) || imgName.StartsWith("resource://"))
                {
                    return;
                }

                var p = new NavigationParameters();
                p.Add("filename", imgName);
                _navigationService.NavigateAsync("ImageViewerPage", p);
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// When MainTitle is present it leads the entry, for example "Duomo [Cathedral] [poi]";
        /// otherwise the entry is "Cathedral [poi]".
        /// </summary>
        public override void LogToAnalytics()
        {
            if (MyBaseElement != null)
            {
                var detail = MyBaseElement as DetailElement;
                if ((detail != null) && !string.IsNullOrWhiteSpace((detail).MainTitle))
                {
                    AppManager.Instance.LogPageToAnalytics(detail.MainTitle + " [" + MyBaseElement.Title + "] [" + MyBaseElement.Id.Type + "]");
                }
                else
                {
                    AppManager.Instance.LogPageToAnalytics(MyBaseElement.Title + " [" + MyBaseElement.Id.Type + "]");
                }
            }
        }

    }
}
