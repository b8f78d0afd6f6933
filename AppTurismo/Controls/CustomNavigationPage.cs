/*
 * A NavigationPage with an IsGestureEnabled flag per instance, true by default, and a static title
 * font family shared by all instances. This class only stores both values and does not read either
 * of them.
 */
using Xamarin.Forms;

namespace AppTurismo.Controls
{
    public class CustomNavigationPage : NavigationPage
    {
        /// <summary>
        /// Font of the navigation bar title (read by the platform renderers)
        /// </summary>
        public static string BarFontFamily { get; set; }

        public static readonly BindableProperty IsGestureEnabledProperty = BindableProperty.Create(nameof(IsGestureEnabled), typeof(bool), typeof(CustomNavigationPage), true);

        public bool IsGestureEnabled
        {
            get { return (bool)GetValue(IsGestureEnabledProperty); }
            set { SetValue(IsGestureEnabledProperty, value); }
        }

        public CustomNavigationPage()
        {
        }

        public CustomNavigationPage(Page root) : base(root)
        {
        }
    }
}
