/*
 * Loads its XAML, gives itself to its BaseElementPageViewModel binding context as Page, and
 * honours the iOS safe area.
 */
using AppTurismo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace AppTurismo.Views
{
    public partial class DetailElementExtraInfosPage : ContentPage
    {
        public DetailElementExtraInfosPage()
        {
            // Must run before the cast below, which reads BindingContext after the XAML loads.
            InitializeComponent();
            (BindingContext as BaseElementPageViewModel).Page = this;
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
    }
}
