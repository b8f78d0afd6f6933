/*
 * Builds the navigation page from XAML and hands it to its view model.
 */
using AppTurismo.ViewModels;

using Xamarin.Forms;

namespace AppTurismo.Views
{
    public partial class AppTurismoNavigationPage : Controls.CustomNavigationPage
    {
        public AppTurismoNavigationPage()
        {
            InitializeComponent();

            // The cast throws if the XAML sets another type.
            var viewModel = (AppTurismoNavigationPageViewModel)BindingContext;
            viewModel.Page = this;
        }
    }
}
