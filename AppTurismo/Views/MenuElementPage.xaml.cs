/*
 * Page constructor that hands itself to its view model and keeps iOS content inside the safe area.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace AppTurismo.Views
{
    public partial class MenuElementPage : ContentPage
    {
        public MenuElementPage()
        {
            // Runs before the cast below; a binding context of another type makes that cast null
            // and throw.
            InitializeComponent();

            // ottengo il riferimento della page
            (BindingContext as ViewModels.BaseElementPageViewModel).Page = this;

            // Pads content away from the iOS notch and home indicator.
            On<iOS>().SetUseSafeArea(true);
        }

    }
}
