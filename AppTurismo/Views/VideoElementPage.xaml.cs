/*
 * Code-behind for the video element page: gives the bound view model a reference to the page for
 * toolbar changes, enables the iOS safe area, and pauses the video when the page disappears.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Prism.Mvvm;

namespace AppTurismo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VideoElementPage : ContentPage
	{
		public VideoElementPage()
		{
			// BindingContext must already be a BaseElementPageViewModel here, or the following
			// cast throws.
			InitializeComponent();

			((ViewModels.BaseElementPageViewModel)BindingContext).Page = this;

			On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			VideoPlayer.Pause();
		}
	}
}
