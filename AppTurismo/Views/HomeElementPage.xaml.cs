/*
 * Loads the page from XAML, gives its view model a reference to the page, and keeps iOS content
 * inside the safe area.
 */
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace AppTurismo.Views
{
    public partial class HomeElementPage : ContentPage
    {
        public HomeElementPage()
        {
			// Must run first: the cast below fails unless BindingContext is already a
			// BaseElementPageViewModel.
			InitializeComponent();

            ((AppTurismo.ViewModels.BaseElementPageViewModel)BindingContext).Page = this;
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
    }
}
