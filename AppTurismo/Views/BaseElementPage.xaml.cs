/*
 * Builds the page from XAML, lets its view model reach the page, and keeps iOS content within
 * safe-area insets.
 */
using AppTurismo.Managers;
using AppTurismo.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace AppTurismo.Views
{
    public partial class BaseElementPage : ContentPage
    {
        public BaseElementPage()
        {
            InitializeComponent();

            // BindingContext exists only after InitializeComponent.
            var viewModel = (BaseElementPageViewModel)BindingContext;
            viewModel.Page = this;

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
    }
}
