/*
 * Builds the master-detail main page from compiled XAML, shows the master pane as a popover over
 * the detail, and keeps iOS content inside the safe area.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace AppTurismo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : MasterDetailPage
    {
        public MainPage()
        {
            InitializeComponent();
            this.MasterBehavior = MasterBehavior.Popover;
            this.On<iOS>().SetUseSafeArea(true);
        }
    }
}
