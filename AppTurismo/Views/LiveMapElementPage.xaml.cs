/*
 * Shows a live map page: it gives the map control and the page itself to its view models, then
 * starts position updates when the page appears and stops them when it disappears.
 */
using AppTurismo.Controls;
using AppTurismo.Managers;
using AppTurismo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace AppTurismo.Views
{
    public partial class LiveMapElementPage : ContentPage
    {
        public LiveMapElementPage()
        {
            // Builds MyMap from the XAML, so it must run before the map is handed over below.
            InitializeComponent();

            //Passa il riferimento del Map alla viewModel
            (BindingContext as LiveMapElementPageViewModel).MapControl = MyMap;

            (BindingContext as BaseElementPageViewModel).Page = this;

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

        protected override void OnAppearing()
        {
            (BindingContext as LiveMapElementPageViewModel).StartUpdatingPositions();
        }

        /// <summary>
        /// Pairs with OnAppearing so position updates stop whenever the page is off screen.
        /// </summary>
        protected override void OnDisappearing()
        {
            (BindingContext as LiveMapElementPageViewModel).StopUpdatingPositions();
        }
    }
}
