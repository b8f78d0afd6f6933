/*
 * Code-behind for a map page that hands its map control and itself to its view model and keeps iOS
 * content inside the safe area.
 */
using Xamarin.Forms;
using AppTurismo.ViewModels;
using System.CodeDom.Compiler;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.GoogleMaps;
using Plugin.ExternalMaps.Abstractions;
using AppTurismo.Controls;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace AppTurismo.Views
{
    public partial class MapElementPage : ContentPage
    {
        public MapElementPage()
        {
			// Builds the XAML elements, including MyMap, which the next lines give to the view
			// model; BindingContext must already be a MapElementPageViewModel, or the casts throw.
			InitializeComponent();

			((MapElementPageViewModel)BindingContext).MapControl = MyMap;
			((BaseElementPageViewModel)BindingContext).Page = this;

			// Only affects iOS.
			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<iOS>(), true);
        }
	}
}
