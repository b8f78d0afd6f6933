/*
 * Drives the main page of a detail element. SetElement, called through the base class, builds HTML
 * for a WebView from the element, sets HasExtraInfo, HasGallery and ButtonsBarVisible, and
 * refreshes the can-execute state of the commands that read them. The commands open sub-pages
 * (extra infos, gallery, itineraries, and food or sleep lists near the element) by passing the
 * element or a list id through Prism navigation. Others open external maps or URIs, or toggle a
 * multimedia menu through a toolbar item that SetElement adds when multimedia entries exist.
 */
namespace AppTurismo.ViewModels
{
    using Prism.Commands;
    using Prism.Events;
    using Prism.Navigation;
    using Prism.Services;
    using AppTurismo.Interfaces;
    using AppTurismo.Model;
    using AppTurismo.Model.Elements;
    using Plugin.ExternalMaps;
    using AppTurismo.Managers;
    using AppTurismo.Utility;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Xamarin.Forms;

    public class DetailElementPageViewModel : BaseElementPageViewModel
    {
        /// <summary>
        /// Radius handed to ListElementDistanceFilter when opening food or sleep lists around the
        /// element.
        /// </summary>
        private double defaultFacilityRange = 30.0;

        private bool _multimediaMenuVisible;
        private IEnumerable<BaseElement> _multimediaItems;
        private WebViewSource _webViewSource;
        private bool _hasGallery;
        private bool _hasExtraInfo;

        public DelegateCommand OpenNavigatorCommand { get; set; }
        public DelegateCommand ShowMultimediaCommand { get; set; }
        public DelegateCommand OpenInfoCommand { get; set; }
        public DelegateCommand OpenItinerariesCommand { get; set; }
        public DelegateCommand<string> OpenFacilitiesCommand { get; set; }
        public DelegateCommand OpenGalleryCommand { get; set; }
        public DelegateCommand<string> WebViewNavigatingCommand { get; set; }
        public DelegateCommand<ElementId> MultimediaElementSelectedCommand { get; set; }

        public bool MultimediaMenuVisible
        {
            get { return _multimediaMenuVisible; }
            set { SetProperty(ref _multimediaMenuVisible, value); }
        }

        public bool HasGallery
        {
            get { return _hasGallery; }
            set { SetProperty(ref _hasGallery, value); }
        }

        public bool HasExtraInfo
        {
            get { return _hasExtraInfo; }
            set { SetProperty(ref _hasExtraInfo, value); }
        }

        public IEnumerable<BaseElement> MultimediaElements
        {
            get { return _multimediaItems; }
            set { SetProperty(ref _multimediaItems, value); }
        }

        public WebViewSource WebViewSource
        {
            get { return _webViewSource; }
            set { SetProperty(ref _webViewSource, value); }
        }

        /// <summary>
        /// Starts visible; SetElement hides it when the element has no extra info, no gallery and
        /// no itineraries list.
        /// </summary>
        private bool _buttonsBarVisible = true;

        public bool ButtonsBarVisible
        {
            get { return _buttonsBarVisible; }
            set { SetProperty(ref _buttonsBarVisible, value); }
        }

        public DetailElementPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IEventAggregator eventAggregator)
            : base(navigationService, dialogService, eventAggregator)
        {
            // Passes MainTitle and the element's latitude and longitude to the external maps
            // plugin; WebViewNavigatingCommand also runs it for the location link.
            OpenNavigatorCommand = new DelegateCommand(async () =>
            {
                await CrossExternalMaps.Current.NavigateTo((MyBaseElement as DetailElement).MainTitle, MyBaseElement.Latitude.Value, MyBaseElement.Longitude.Value);
            });

            // Can execute only while HasExtraInfo is true; SetElement raises CanExecuteChanged
            // after setting the flag.
            OpenInfoCommand = new DelegateCommand(() =>
            {
                var p = new NavigationParameters();
                p.Add("element", MyBaseElement);
                navigationService.NavigateAsync("DetailElementExtraInfosPage", p);
            }, () => HasExtraInfo);

            OpenItinerariesCommand = new DelegateCommand(async () =>
            {
                await AppManager.Instance.NavigateToPage(_navigationService, (MyBaseElement as DetailElement).ItinerariesListId);
            }, () => MyBaseElement != null && (MyBaseElement as DetailElement).ItinerariesListId != null);

            // The parameter picks which list id to send: "food" sends FoodListId, "sleep" sends
            // SleepListId, and any other value sends no id. Every case sends a distance filter
            // built from the current element and defaultFacilityRange.
            OpenFacilitiesCommand = new DelegateCommand<string>(
                (string type) =>
                {
                    var p = new NavigationParameters();
                    switch (type)
                    {
                        case "food":
                            p.Add("id", (MyBaseElement as DetailElement).FoodListId);
                            break;
                        case "sleep":
                            p.Add("id", (MyBaseElement as DetailElement).SleepListId);
                            break;
                    }
                    p.Add("distance", new ListElementDistanceFilter(MyBaseElement, defaultFacilityRange));
                    navigationService.NavigateAsync("ListElementPage", p);
                }, (string type) =>
                {
                    // Disabled when the chosen list id is null; otherwise enabled only if an
                    // element is set and has a position.
                    if (MyBaseElement != null)
                    {
                        switch (type)
                        {
                            case "food":
                                if ((MyBaseElement as DetailElement).FoodListId == null)
                                    return false;
                                break;
                            case "sleep":
                                if ((MyBaseElement as DetailElement).SleepListId == null)
                                    return false;
                                break;
                        }
                    }
                    return MyBaseElement != null && MyBaseElement.IsPositionPresent;
                });

            OpenGalleryCommand = new DelegateCommand(() =>
            {
                var p = new NavigationParameters();
                p.Add("element", MyBaseElement);
                navigationService.NavigateAsync("DetailElementGalleryPage", p);
            }, () => HasGallery);

            WebViewNavigatingCommand = new DelegateCommand<string>(url =>
            {
                if (url == "evvitix://location")
                {
                    OpenNavigatorCommand.Execute();
                }
                else if (url.StartsWith("http"))
                {
                    Device.OpenUri(new Uri(url));
                }
            });

            // Can execute only once SetElement has assigned a non-empty MultimediaElements list.
            ShowMultimediaCommand = new DelegateCommand(() => MultimediaMenuVisible = !MultimediaMenuVisible,
                () => MultimediaElements != null);

            // The selected element's Id string is opened directly as a URI.
            MultimediaElementSelectedCommand = new DelegateCommand<ElementId>(elementId =>
            {
                Device.OpenUri(new Uri(elementId.Id));
            });
        }

        protected override void SetElement(BaseElement element)
        {
            base.SetElement(element);
            if (element == null)
                return;

            var detail = element as DetailElement;
            if (detail == null)
                return;

            // The HTML is regenerated from the element on every call, and the base URL comes from
            // the platform IBaseUrl service, so relative resources in the HTML resolve against it.
            WebViewSource = new HtmlWebViewSource
            {
                Html = HtmlGenerator.GenerateHtmlContent(detail),
                BaseUrl = DependencyService.Get<IBaseUrl>().Get()
            };

            // RaiseCanExecuteChanged is needed because ShowMultimediaCommand's condition reads
            // MultimediaElements, and a DelegateCommand does not re-check on its own.
            if (detail.MultimediaElements != null && detail.MultimediaElements.Count > 0)
            {
                MultimediaElements = detail.MultimediaElements;
                ShowMultimediaCommand.RaiseCanExecuteChanged();
            }

            HasExtraInfo = (detail.Infos != null && detail.Infos.Count > 0);
            HasGallery = (detail.Gallery != null && detail.Gallery.Count > 0);

            // The flags must be set before these calls, because each can-execute delegate reads
            // them when the view re-queries.
            OpenInfoCommand.RaiseCanExecuteChanged();
            OpenItinerariesCommand.RaiseCanExecuteChanged();
            OpenFacilitiesCommand.RaiseCanExecuteChanged();
            OpenGalleryCommand.RaiseCanExecuteChanged();

            // For example, an element with no infos, no gallery and a null ItinerariesListId hides
            // the bar.
            ButtonsBarVisible = HasExtraInfo || HasGallery || detail.ItinerariesListId != null;

            // Runs last so that MultimediaElements is already assigned.
            AddToolbarItems();
        }

        /// <summary>
        /// Adds one multimedia toolbar item to the page on each call when MultimediaElements has
        /// entries; the item toggles MultimediaMenuVisible through ShowMultimediaCommand.
        /// </summary>
        private void AddToolbarItems()
        {
            if (MultimediaElements != null && MultimediaElements.Count() > 0)
            {
                var toolbarItems = Page.ToolbarItems;

                toolbarItems.Add(new ToolbarItem
                {
                    Command  = ShowMultimediaCommand,
                    Icon     = "toolbar_item_eye.png",
                    Text     = "Multimedia",
                });
            }
        }
    }
}
