/*
 * Page that hosts a web video player: it hands itself to its view model when created and pauses
 * the player through script when it disappears.
 */
using AppTurismo.Controls;
using AppTurismo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppTurismo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExternalVideoElementPage : ContentPage
    {
        public ExternalVideoElementPage()
        {
            InitializeComponent();
            ((BaseElementPageViewModel)this.BindingContext).Page = this;
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Any exception from the pause script is discarded, so leaving the page still
            // completes.
            try
            {
                webViewPlayer.Eval("pauseVideo();");
            }
            catch
            {

            }
        }
    }
}
