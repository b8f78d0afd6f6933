/*
 * Code-behind for a XAML page: it builds the compiled layout and, on iOS, keeps the content inside
 * the safe area.
 */
using AppTurismo.ViewModels;
using Xamarin.Forms;

using Prism.Events;
using AppTurismo.Events;
using AppTurismo.Interfaces;
using FFImageLoading.Work;
using FFImageLoading;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace AppTurismo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ImageViewerPage : ContentPage
    {
		public ImageViewerPage ()
		{
			InitializeComponent ();
            // This is an iOS platform setting, so other platforms ignore it.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
    }
}
