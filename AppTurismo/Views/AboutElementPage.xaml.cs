/*
 * Builds the page from XAML, gives its view model a page reference, and keeps iOS content inside
 * the safe area.
 */
using AppTurismo.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace AppTurismo.Views
{
    public partial class AboutElementPage : ContentPage
    {
        public AboutElementPage()
        {
            InitializeComponent();

            // BindingContext is set by the XAML, so this runs after InitializeComponent.
            var viewModel = (BaseElementPageViewModel)BindingContext;
            viewModel.Page = this;

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
    }
}
