/*
 * Plays an intro video on a loading page. The video fades in once it is ready, and either its own
 * end or a double tap on it hides it and marks the bound view model's VideoCompleted as true.
 */
using AppTurismo.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace AppTurismo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPage : ContentPage
    {
        public LoadingPage()
        {
            InitializeComponent();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);

            VideoPlayer.VideoCompleted += VideoPlayer_VideoCompleted;

            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += VideoTap_Tapped;
            // A single tap does nothing; only a double tap skips the video.
            tap.NumberOfTapsRequired = 2;

            VideoPlayer.GestureRecognizers.Add(tap);
            VideoPlayer.VideoReady += VideoPlayer_VideoReady;
        }

        private void VideoPlayer_VideoReady(object sender, EventArgs e)
        {
            // Fades the container to full opacity over 250 ms.
            VideoContainer.FadeTo(1, 250, Easing.CubicInOut);
        }

        private void VideoTap_Tapped(object sender, EventArgs e)
        {
            SetVideoCompleted();
        }

        private void VideoPlayer_VideoCompleted(object sender, EventArgs e)
        {
            SetVideoCompleted();
        }

        /// <summary>
        /// Shared by the skip tap and the natural end, so both finish the same way. BindingContext
        /// must be a LoadingPageViewModel, or the cast throws.
        /// </summary>
        private void SetVideoCompleted()
        {
            VideoContainer.IsVisible = false;
            VideoPlayer.IsVisible = false;

            ((LoadingPageViewModel)BindingContext).VideoCompleted = true;
        }
    }
}
