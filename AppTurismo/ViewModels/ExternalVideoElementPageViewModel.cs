/*
 * Shows an external video element. SetElement takes the element's WebViewSource and assigns it on
 * the main thread, and WebViewNavigatingCommand hands navigations from that WebView to the system
 * URI handler.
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
    using Xamarin.Forms;

    public class ExternalVideoElementPageViewModel : BaseElementPageViewModel
    {
        private WebViewSource _webViewSource;

        public WebViewSource WebViewSource
        {
            get { return _webViewSource; }
            set { SetProperty(ref _webViewSource, value); }
        }

        public DelegateCommand<string> WebViewNavigatingCommand { get; set; }

        public ExternalVideoElementPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IEventAggregator eventAggregator)
            : base(navigationService, dialogService, eventAggregator)
        {
            WebViewNavigatingCommand = new DelegateCommand<string>(url =>
            {
                if (string.IsNullOrWhiteSpace(url))
                    return;

                try
                {
                    // Non faccio andare in file e faccio eseguire ad android il player (se disponibile)
                    if (url.StartsWith("file:///"))
                        url = url.Replace("file:///", "http://");
                    Device.OpenUri(new System.Uri(url));
                }
                catch
                {
                }
            });
        }

        protected override void SetElement(BaseElement element)
        {
            base.SetElement(element);
            if (element == null)
                return;

            // Elements of any other type leave WebViewSource unchanged.
            var extVideo = element as ExternalVideoElement;
            if (extVideo == null)
                return;

            if (extVideo.Source != null)
            {
                // Assigned on the main thread so the bound WebView is updated from the UI thread;
                // a null source leaves the previous one.
                Device.BeginInvokeOnMainThread(() => { WebViewSource = extVideo.Source; });
            }
        }

        private ElementId _toolbarElement;

        public ElementId ToolbarElementId
        {
            get { return _toolbarElement; }
            set { SetProperty(ref _toolbarElement, value); }
        }
    }
}
