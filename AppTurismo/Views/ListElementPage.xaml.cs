/*
 * Code-behind of the list page. After loading the XAML it hands its page to the view model and
 * keeps content inside the iOS safe area.
 */
using AppTurismo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace AppTurismo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListElementPage : ContentPage
    {
        public ListElementPage()
        {
            InitializeComponent();
            ((BaseElementPageViewModel)BindingContext).Page = this;
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
    }
}
