/*
 * Builds the home page state from a HomeElement: the header image and texts, the child elements,
 * the background image and a tutorial popup. The SetElement override passes the element to a typed
 * overload, which copies its fields, reads the stored tutorial flag and adds the tutorial toolbar
 * item. The header height starts from an assumed 750x1500 image and is recomputed when the header
 * image reports its real size. Each change of height also resizes the header fonts and text
 * margin. Whether the tutorial was seen combines an in-memory flag with a key kept in
 * Application.Current.Properties, so once the key is stored the page always reports the tutorial
 * as shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using AppTurismo.Model;
using AppTurismo.Model.Elements;
using AppTurismo.Managers;
using Xamarin.Forms;
using FFImageLoading.Args;
using AppTurismo.Utility;

namespace AppTurismo.ViewModels
{
    public class HomeElementPageViewModel : BaseElementPageViewModel
    {
        #region Constants

        // Key used for Xamarin.Forms.Application.Properties
        const string TUTORIAL_KEY = "tutorialShown";

        #endregion

        #region Member variables

        private double _headerHeight = 0;
        private bool _tutorialShown = false;
        private double _calculatedHeight = 0;

        /// <summary>
        /// Height-to-width ratio of the background, 3/2 = 1.5.
        /// </summary>
        private double backgroundAspectRatio = 3F / 2;

        #endregion

        public DelegateCommand OpenImageViewerCommand { get; set; }

        #region Constructor

        public HomeElementPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IEventAggregator eventAggregator) : 
            base(navigationService, dialogService, eventAggregator)
        {
            ChildElementSelectedCommand = new DelegateCommand<ElementId>(MenuItemSelected);
            // Takes the larger of 1.5 times the screen width (truncated to int) and the screen
            // height, then divides by the scaling; for example, width 400, height 700 and scaling
            // 2 give max(600, 700) / 2 = 350.
            CalculatedHeight = Math.Max((int)(ScreenSize.ScreenWidth * backgroundAspectRatio), ScreenSize.ScreenHeight) / ScreenSize.ScreenScaling;
            // Until the image loads, assumes an image twice as tall as wide, which by
            // CalculateHeaderHeight gives 1500 * ScreenWidth / (750 * density) = 2 * ScreenWidth /
            // density.
            HeaderHeight = CalculateHeaderHeight(750,1500);
            HeaderImageLoadedCommand = new DelegateCommand<SuccessEventArgs>(HeaderImageLoaded);
            ClosePopupCommand = new DelegateCommand(() => { TutorialShown = true; });
            // Marks the tutorial as shown before navigating, so the popup is suppressed even if
            // navigation fails, then opens the page for the tutorial element and passes it as
            // "element"; the casts assume MyBaseElement is a HomeElement.
            ShowTutorialCommand = new DelegateCommand(async () =>
            {
                TutorialShown = true;
                var parameters = new NavigationParameters();
                parameters.Add("element", ((HomeElement)MyBaseElement).TutorialElement);
                await navigationService.NavigateAsync(AppManager.Instance.GetElementPage(((HomeElement)MyBaseElement).TutorialElement.Id), parameters);
            }, () =>
            {
                return IsTutorialPresent;
            });
        }

        /// <summary>
        /// Runs when the header image finishes loading and replaces the assumed 750x1500 height
        /// with one from the image's real pixel size.
        /// </summary>
        private void HeaderImageLoaded(FFImageLoading.Args.SuccessEventArgs args)
        {
            HeaderHeight = CalculateHeaderHeight(args.ImageInformation.CurrentWidth, args.ImageInformation.CurrentHeight);
        }

        /// <summary>
        /// Scales the image height to the screen width and divides by the density; an image of
        /// 1000x500 on a screen width of 1080 with density 3 gives 500 * 1080 / (1000 * 3) = 180.
        /// </summary>
        private double CalculateHeaderHeight(double imageWidth, double imageHeight)
        {
            return imageHeight * ScreenSize.ScreenWidth / (imageWidth * ScreenSize.ScreenDensity);
        }

        public double HeaderHeight
        {
            get { return _headerHeight; }
            set 
            { 
                SetProperty(ref _headerHeight, value); 
                // Text sizes follow the header height: a height of 160 gives a title of 20, a
                // subtitle of 10 and a margin of 10 horizontal and 5 vertical.
                HeaderTitleFontSize = value / 8;
                HeaderSubtitleFontSize = HeaderTitleFontSize * 0.5;
                HeaderTextMargin = new Thickness(HeaderTitleFontSize * 0.5, HeaderTitleFontSize * 0.25);
            }
        }

        public bool TutorialShown
        {
            get 
            {
                // Once the key exists, the getter returns true whatever the field holds, so
                // setting false later has no visible effect.
                if (Application.Current.Properties.ContainsKey(TUTORIAL_KEY))
                {
                    return true;
                }
                return _tutorialShown; 
            }
            set 
            { 
                // The key is only added when it is missing, because Add on an existing key throws.
                if (value && (!Application.Current.Properties.ContainsKey(TUTORIAL_KEY)))
                {
                    Application.Current.Properties.Add(TUTORIAL_KEY, true);
                }
                SetProperty(ref _tutorialShown, value);
                // ShouldShowPopup is derived from this value, so bindings to it must be told to
                // refresh.
                RaisePropertyChanged("ShouldShowPopup");
            }
        }

        public bool IsTutorialPresent
        {
            get 
            { 
                // Before any element is set there is nothing to inspect, so no tutorial.
                if (MyBaseElement == null) 
                {
                    return false;
                }
                return ((HomeElement)MyBaseElement).TutorialElement != null; 
            }
        }

        public bool ShouldShowPopup
        {
            get 
            {
                // The popup shows only when a tutorial exists and has not been seen.
                return IsTutorialPresent && !TutorialShown;
            }
        }

        public double CalculatedHeight
        {
            get { return _calculatedHeight; }
            set { SetProperty(ref _calculatedHeight, value); }
        }

        string _headerImage;
        public string HeaderImage
        {
            get { return _headerImage; }
            set { SetProperty(ref _headerImage, value); }
        }

        string _headerTitle;
        public string HeaderTitle
        {
            get { return _headerTitle; }
            set { SetProperty(ref _headerTitle, value); }
        }

        string _headerSubtitle;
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

        /// <summary>
        /// The "as" cast yields null for any element that is not a HomeElement, and the typed
        /// overload then does nothing.
        /// </summary>
        protected override void SetElement(BaseElement element)
        {
            base.SetElement(element);
            SetElement(element as HomeElement);
        }

        private void SetElement(HomeElement element)
        {
            if (element != null)
            {
                HeaderImage = element.HeaderImage;
                HeaderTitle = element.HeaderTitle;
                HeaderSubtitle = element.HeaderSubtitle;
                ChildElements = element.ChildElements;
                // Syncs the in-memory flag with the stored key, which also refreshes
                // ShouldShowPopup.
                TutorialShown = Application.Current.Properties.ContainsKey(TUTORIAL_KEY);
                // Only the first gallery image becomes the background; with no gallery,
                // BackgroundImage keeps its previous value.
                if ((element.Gallery != null) && (element.Gallery.Count >0))
                {
                    BackgroundImage = element.Gallery[0].Image;
                }
                AddToolbarItems();
            }
        }

        /// <summary>
        /// Navigation for a tapped child element is delegated to AppManager with this page's
        /// navigation service.
        /// </summary>
        private async void MenuItemSelected(ElementId menuItem)
        {
            await AppManager.Instance.NavigateToPage(_navigationService, menuItem);
        }
        #endregion

        #region Commands

        public DelegateCommand<ElementId> ChildElementSelectedCommand { get; private set; }
        public DelegateCommand<SuccessEventArgs> HeaderImageLoadedCommand { get; private set; }
        public DelegateCommand ClosePopupCommand { get; private set; }
        public DelegateCommand ShowTutorialCommand { get; private set; }

        #endregion

        #region Binding

        string _backgroundImage;
        public string BackgroundImage
        {
            get { return _backgroundImage; }
            set { SetProperty(ref _backgroundImage, value); }
        }


        IEnumerable<BaseElement> _items;
        public IEnumerable<BaseElement> ChildElements
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        /// <summary>
        /// Adds an info button bound to ShowTutorialCommand to the page toolbar, only when the home
        /// element has a tutorial.
        /// </summary>
        private void AddToolbarItems()
        {
            if (IsTutorialPresent)
            {
                var toolbarItems = Page.ToolbarItems;
                toolbarItems.Add(new ToolbarItem() { Command = ShowTutorialCommand, Icon = "Info_icon.png", Text = "Tutorial" });
            }
        }
        #endregion

    }
}
