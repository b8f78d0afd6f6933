using System;
using AppTurismo.Model;
using AppTurismo.Model.Elements;
using AppTurismo.Utility;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using ZXing;
using Xamarin.Forms;
using AppTurismo.Managers;
using Plugin.ExternalMaps;
using Plugin.ExternalMaps.Abstractions;
using AppTurismo.Interfaces;
using AppTurismo.Resources;

namespace AppTurismo.ViewModels
{
    public class AboutElementPageViewModel : BaseElementPageViewModel
    {
        private WebViewSource _webViewSource;
        private ElementId _toolbarElement;

        public DelegateCommand OpenToolbarElementCommand { get; set; }

        public AboutElementPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IEventAggregator eventAggregator)
                                 : base(navigationService, dialogService, eventAggregator)
        {
            // Receives every URL the web view tries to open; blank URLs are ignored, and any
            // exception from parsing or opening is swallowed, so a malformed link simply does
            // nothing.
            WebViewNavigatingCommand = new DelegateCommand<string>((url) =>
            {
                if (string.IsNullOrWhiteSpace(url))
                    return;
                try
                {
                    if (url.StartsWith("getapp://"))
                    {
                        OpenDownloadPage(url.Replace("getapp://", ""));
                        return;
                    }
                    if(url.StartsWith("toolbar://"))
                    {
                        OpenToolbarElement();
                        return;
                    }
                    if (url.StartsWith("file:///"))
                    {
                        url = url.Replace("file:///", "http://");
                    }
                    Device.OpenUri(new Uri(url));
                }
                catch { }
            });

            OpenToolbarElementCommand = new DelegateCommand(() =>
            {
                OpenToolbarElement();
            });
        }

        /// <summary>
        /// Only the name "arvr" with a configured MultimediaApp produces URLs; any other name
        /// leaves appUrl empty, and the method then neither opens anything nor goes back.
        /// </summary>
        private void OpenDownloadPage(string appname)
        {
            string appUrl = string.Empty;
            string fallbackUrl = string.Empty;
            if (appname == "arvr" && AppManager.Instance.CurrentConfiguration.MultimediaApp != null)
            {
                var downloadInfo = AppManager.Instance.CurrentConfiguration.MultimediaApp.GetDownloadInfo();
                if (downloadInfo != null)
                {
                    appUrl = downloadInfo.DownloadUrl;
                    fallbackUrl = downloadInfo.FallbackUrl;
                }
            }

            if (string.IsNullOrWhiteSpace(appUrl) == false)
            {
                try
                {
                    // The platform service decides whether the app URL can be handled; if not, the
                    // fallback URL is used, and if opening throws, the fallback is tried once more
                    // with its own failure ignored.
                    if (DependencyService.Get<IDeviceUtils>().CanOpenUri(appUrl))
                        Device.OpenUri(new Uri(appUrl));
                    else if (string.IsNullOrWhiteSpace(fallbackUrl) == false)
                        Device.OpenUri(new Uri(fallbackUrl));
                }
                catch 
                {
                    if (string.IsNullOrWhiteSpace(fallbackUrl) == false)
                    {
                        try
                        {
                            Device.OpenUri(new Uri(fallbackUrl));
                        }
                        catch { }
                    }
                }
                // Leaves the about page after the attempt, whether or not anything opened; the
                // returned task is not awaited.
                _navigationService.GoBackAsync();
            }
        }

        public WebViewSource WebViewSource
        {
            get { return _webViewSource; }
            set { SetProperty(ref _webViewSource, value); }
        }

        public DelegateCommand<string> WebViewNavigatingCommand { get; set; }

        protected override void SetElement(BaseElement element)
        {
            // The base stores the element and its texts, or shows an error and goes back when it
            // is null, so the early return skips only this page's extra setup.
            base.SetElement(element);
            if (element == null)
                return;

            AboutElement about = element as AboutElement;
            if (about == null)
                return;

            // Source takes precedence over MainText; if both are null, WebViewSource keeps its
            // previous value.
            if (about.Source != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    WebViewSource = about.Source;
                });
            }
            else if (about.MainText != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    WebViewSource = new HtmlWebViewSource()
                    {
                        Html = HtmlGenerator.GenerateHtmlContent(about)
                    };
                });
            }

            // Must be assigned before AddToolbarItems, which reads it to decide whether to add the
            // button.
            ToolbarElementId = about.MoreInfoElementId;
            AddToolbarItems();
        }

        public ElementId ToolbarElementId
        {
            get => _toolbarElement;
            set => SetProperty(ref _toolbarElement, value);
        }

        /// <summary>
        /// Does nothing when there is no linked element; being async void, callers do not wait for
        /// the navigation to finish.
        /// </summary>
        public async void OpenToolbarElement()
        {
            if(ToolbarElementId != null)
            {
                await AppManager.Instance.NavigateToPage(_navigationService, ToolbarElementId);
            }
        }

        private void AddToolbarItems()
        {
            if(ToolbarElementId != null)
            {
                // Requires Page to have been set by the view, otherwise this throws.
                Page.ToolbarItems.Add(new ToolbarItem
                {
                    Command = OpenToolbarElementCommand,
                    Icon = "toolbar_item_eye.png",
                    Text = "Multimedia"
                });
            }
        }
    }
}
