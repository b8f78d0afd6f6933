/*
 * Builds a detail page from its XAML, gives its view model a reference back to the page, and keeps
 * iOS content inside the safe area.
 */
using AppTurismo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace AppTurismo.Views
{
    public partial class DetailElementPage : ContentPage
    {
        public DetailElementPage()
        {
            // Must run before the cast below, which requires BindingContext to already hold a
            // BaseElementPageViewModel.
            InitializeComponent();

            ((BaseElementPageViewModel)BindingContext).Page = this;

            // Keeps content clear of the iOS notch and home indicator; other platforms ignore
            // this.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
        }
    }
}
