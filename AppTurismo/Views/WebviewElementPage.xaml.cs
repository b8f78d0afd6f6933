/*
 * Links the page to its view model and intercepts navigation. Only the URL already loaded as the
 * source may load in place; any other requested address is cancelled and opened through
 * Device.OpenUri instead.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace AppTurismo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebviewElementPage : ContentPage
    {
        public WebviewElementPage()
        {
            InitializeComponent();

            (BindingContext as ViewModels.BaseElementPageViewModel).Page = this;

            On<iOS>().SetUseSafeArea(true);
            wv.Navigating += OnNavigating;
        }

        void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            UrlWebViewSource uriWebViewSource = wv.Source as UrlWebViewSource;

            // A source that is not a UrlWebViewSource gives null here, so every navigation is
            // cancelled and sent out.
            if ((uriWebViewSource != null) && (uriWebViewSource.Url == e.Url))
                return;

            e.Cancel = true;
            Device.OpenUri(new Uri(e.Url));
        }
    }
}
