/*
 * Disables swipe gestures on the app's nested master-detail and navigation pages while this page
 * is shown, and re-enables them when it leaves.
 */
using AppTurismo.Controls;
using Xamarin.Forms;

namespace AppTurismo.Views
{
    public partial class SensorialProfileElementPage : ContentPage
    {
        public SensorialProfileElementPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            SetGestureEnabled(false);
        }

        protected override void OnDisappearing()
        {
            SetGestureEnabled(true);
        }

        private void SetGestureEnabled(bool enabled)
        {
            // Walks outer MasterDetailPage, then its Detail if also MasterDetailPage, then that
            // Detail if CustomNavigationPage; it stops at the first level of a different type,
            // leaving deeper pages unchanged.
            if (Application.Current.MainPage is MasterDetailPage mp)
            {
                mp.IsGestureEnabled = enabled;
                if (mp.Detail is MasterDetailPage mdp)
                {
                    mdp.IsGestureEnabled = enabled;
                    if (mdp.Detail is CustomNavigationPage cnp)
                    {
                        cnp.IsGestureEnabled = enabled;
                    }
                }
            }
        }
    }
}
