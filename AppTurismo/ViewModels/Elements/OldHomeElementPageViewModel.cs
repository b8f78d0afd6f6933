/*
 * Drives a home page made of a header image with a title and subtitle, a list of child elements
 * that navigate when chosen, and an optional image gallery whose current image can open in a
 * viewer. The header height starts from a fixed 750x1500 image ratio and is recomputed once
 * FFImageLoading reports the real image size. Each HeaderHeight assignment also derives the title
 * and subtitle font sizes and the text margin. SetElement copies the data from a HomeElement and
 * wraps each gallery item with a callback to OpenImageViewer, which uses GalleryPosition to pick
 * the image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppTurismo.Managers;
using AppTurismo.Model;
using AppTurismo.Model.Elements;
using AppTurismo.Utility;
using FFImageLoading.Args;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace AppTurismo.ViewModels
{
    public class OldHomeElementPageViewModel : BaseElementPageViewModel
    {
        double _headerHeight;
        /// <summary>
        /// Multiplied by the screen width in the constructor to get the minimum background height.
        /// </summary>
        double backgroundAspectRatio = 1.5;

        /// <summary>
        /// Both flags start true and stay true until a HomeElement with its gallery data is set.
        /// </summary>
        bool _hasGallery = true;
        bool _hasMultipleImages = true;
        IEnumerable<DetailElementGalleryPageViewModel.ElementGalleryItemWrapper> _galleryItems;
        int _galleryPosition;
        double _calculatedHeight;
        string _headerImage;
        string _headerTitle;
        string _headerSubtitle;

        IEnumerable<BaseElement> _items;

        public DelegateCommand<ElementId> ChildElementSelectedCommand { get; set; }
        public DelegateCommand<SuccessEventArgs> HeaderImageLoadedCommand { get; set; }
        public DelegateCommand OpenImageViewerCommand { get; set; }


        public OldHomeElementPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IEventAggregator eventAggregator) : base(navigationService, dialogService, eventAggregator)
        {
            ChildElementSelectedCommand = new DelegateCommand<ElementId>(MenuItemSelected);
            // The product is truncated to int before Max. For example, a width of 1080, a height
            // of 1920 and a scaling of 2.5 give max(1620, 1920) / 2.5 = 768.
            CalculatedHeight = Math.Max((int)(ScreenSize.ScreenWidth * backgroundAspectRatio), ScreenSize.ScreenHeight) / ScreenSize.ScreenScaling;
            // Placeholder until the image loads. With a width of 1080 and a scaling of 2.5: 1500 *
            // 1080 / (750 * 2.5) = 864.
            HeaderHeight = CalculateHeaderHeight(750, 1500);
            HeaderImageLoadedCommand = new DelegateCommand<SuccessEventArgs>(HeaderImageLoaded);
            OpenImageViewerCommand = new DelegateCommand(OpenImageViewer);
        }

        void HeaderImageLoaded(SuccessEventArgs args) => HeaderHeight = CalculateHeaderHeight(args.ImageInformation.CurrentWidth, args.ImageInformation.CurrentHeight);

        /// <summary>
        /// Scales the image so its width fills the screen width in scaled units, keeping its aspect
        /// ratio.
        /// </summary>
        double CalculateHeaderHeight(double imageWidth, double imageHeight) => imageHeight * ScreenSize.ScreenWidth / (imageWidth * ScreenSize.ScreenScaling);

        public double HeaderHeight
        {
            get { return _headerHeight; }
            set
            {
                // The derived sizes are reassigned on every set, even when the height is
                // unchanged. A height of 864 gives a title size of 108, a subtitle size of 54, and
                // a margin of 54 horizontally and 27 vertically.
                SetProperty(ref _headerHeight, value);

                HeaderTitleFontSize = value / 8;
                HeaderSubtitleFontSize = HeaderTitleFontSize * 0.5;
                HeaderTextMargin = new Thickness(HeaderTitleFontSize * 0.5, HeaderTitleFontSize * 0.25);
            }
        }

        public bool HasGallery
        {
            get { return _hasGallery; }
            set { SetProperty(ref _hasGallery, value); }
        }

        public bool HasMultipleImages
        {
            get { return _hasMultipleImages; }
            set { SetProperty(ref _hasMultipleImages, value); }
        }

        public IEnumerable<DetailElementGalleryPageViewModel.ElementGalleryItemWrapper> GalleryItems
        {
            get { return _galleryItems; }
            set { SetProperty(ref _galleryItems, value); }
        }

        public int GalleryPosition
        {
            get { return _galleryPosition; }
            set { SetProperty(ref _galleryPosition, value); }
        }

        public double CalculatedHeight
        {
            get { return _calculatedHeight; }
            set { SetProperty(ref _calculatedHeight, value); }
        }

        public IEnumerable<BaseElement> ChildElements
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        public string HeaderImage
        {
            get { return _headerImage; }
            set { SetProperty(ref _headerImage, value); }
        }

        public string HeaderTitle
        {
            get { return _headerTitle; }
            set { SetProperty(ref _headerTitle, value); }
        }

        public string HeaderSubtitle
        {
            get { return _headerSubtitle; }
            set { SetProperty(ref _headerSubtitle, value); }
        }

        double _headerTitleFontSize;
        public double HeaderTitleFontSize
        {
            get { return _headerTitleFontSize; }
            set { SetProperty(ref _headerTitleFontSize, value); }
        }

        double _headerSubtitleFontSize;
        public double HeaderSubtitleFontSize
        {
            get { return _headerSubtitleFontSize; }
            set { SetProperty(ref _headerSubtitleFontSize, value); }
        }

        Thickness _headerTextMargin;
        public Thickness HeaderTextMargin
        {
            get { return _headerTextMargin; }
            set { SetProperty(ref _headerTextMargin, value); }
        }

        protected override void SetElement(BaseElement element)
        {
            base.SetElement(element);
            SetElement(element as HomeElement);
        }

        void SetElement(HomeElement element)
        {
            if (element == null)
                return;

            HeaderImage = element.HeaderImage;
            HeaderTitle = element.HeaderTitle;
            HeaderSubtitle = element.HeaderSubtitle;

            ChildElements = element.ChildElements;

            // The gallery needs a non-null list with at least one item, and HasMultipleImages
            // needs at least two. Without a gallery, GalleryItems and GalleryPosition keep
            // whatever they held before.
            HasGallery = element.Gallery != null && element.Gallery.Count > 0;
            HasMultipleImages = HasGallery && element.Gallery.Count > 1;
            if (HasGallery)
            {
                List<DetailElementGalleryPageViewModel.ElementGalleryItemWrapper> wrapperList = new List<DetailElementGalleryPageViewModel.ElementGalleryItemWrapper>();
                foreach (var item in element.Gallery)
                    wrapperList.Add(new DetailElementGalleryPageViewModel.ElementGalleryItemWrapper(item, OpenImageViewer));

                GalleryItems = wrapperList;
                // Resetting to the first item keeps a position from an earlier, longer gallery
                // from indexing past this one.
                GalleryPosition = 0;
            }
        }

        void OpenImageViewer()
        {
            try
            {
                // Reads the backing field directly. A null GalleryItems or an out-of-range
                // position throws, and the empty catch turns that into doing nothing.
                string image = GalleryItems.ToArray()[_galleryPosition].Item.Image;

                if (string.IsNullOrEmpty(image) || image.StartsWith("resource://"))
                    return;
                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("filename", image);
                // The navigation task is not awaited, so the catch covers only the lookup and the
                // parameter setup.
                _navigationService.NavigateAsync("ImageViewerPage", parameters);
            }
            catch { }
        }

        async void MenuItemSelected(ElementId menuItem)
        {
            // Uses the same NavigateToPage arguments as the VR command in the menu page.
            await AppManager.Instance.NavigateToPage(_navigationService, menuItem, "", false, true);
        }
    }
}
