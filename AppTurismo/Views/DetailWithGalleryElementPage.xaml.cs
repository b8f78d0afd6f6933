/*
 * Loads the page's XAML, gives the page to its view model, and keeps content inside the iOS safe
 * area.
 */
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppTurismo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailWithGalleryElementPage : ContentPage
    {
        public DetailWithGalleryElementPage()
        {
            // Runs before the cast below, which needs BindingContext to be a
            // BaseElementPageViewModel once the XAML has loaded.
            InitializeComponent();
            ((ViewModels.BaseElementPageViewModel)BindingContext).Page = this;

            // Keeps content clear of the notch and home indicator on iOS.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
    }
}
