/*
 * Loads its XAML, registers itself as the Page of its BaseElementPageViewModel binding context,
 * and uses the iOS safe area.
 */
using AppTurismo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace AppTurismo.Views
{
    public partial class DetailElementGalleryPage : ContentPage
    {
        public DetailElementGalleryPage()
        {
            InitializeComponent();
            (BindingContext as BaseElementPageViewModel).Page = this;
            // Keeps gallery content clear of iOS notch and home-indicator insets.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

    }
}
