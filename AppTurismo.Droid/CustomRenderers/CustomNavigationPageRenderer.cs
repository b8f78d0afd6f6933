/*
 * Shows the current page title of a CustomNavigationPage in a custom font on Android. On every
 * element property change, the renderer scans its direct children for an AppCompat Toolbar and
 * remembers it. When the element is a CustomNavigationPage and the static BarFontFamily is set,
 * SetFont finds the first AppCompatTextView inside that toolbar, writes the current page's title
 * into it and applies the typeface loaded from the app assets.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AppTurismo.Controls;
using AppTurismo.Droid.CustomRenderers;
using AppTurismo.Droid.Utils;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: ExportRenderer(typeof(CustomNavigationPage), typeof(CustomNavigationPageRenderer))]
namespace AppTurismo.Droid.CustomRenderers
{
    public class CustomNavigationPageRenderer : NavigationPageRenderer
    {
		
		/// <summary>
		/// Assigned only when a search finds a toolbar, so a later search that finds none keeps the
		/// earlier one.
		/// </summary>
		private Android.Support.V7.Widget.Toolbar m_toolbar;

        public CustomNavigationPageRenderer(Context context) : base(context)
        {

        }
		
		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
			for (int i = 0; i < ChildCount; i++)
            {
                Android.Views.View view = GetChildAt(i);
                if (view is Android.Support.V7.Widget.Toolbar)
                {
                    m_toolbar = (Android.Support.V7.Widget.Toolbar)view;
                    break;
                }
            }

            // Nothing is styled until a toolbar has been found and the element is a
            // CustomNavigationPage.
            if (!(Element is CustomNavigationPage && m_toolbar != null))
            {
                return;
            }


            // BarFontFamily is static, so one font setting applies to every CustomNavigationPage.
            if(CustomNavigationPage.BarFontFamily != null)
                SetFont();
        }

        protected void SetFont()
        {
            var element = Element as CustomNavigationPage;
            for (var i = 0; i < m_toolbar.ChildCount; i++)
            {
                var view = m_toolbar.GetChildAt(i);
                var textView = view as Android.Support.V7.Widget.AppCompatTextView;
                if (textView != null)
                {
                    // The font is loaded again from the assets on each call.
                    var myTypeface = FontLoader.LoadFont(CustomNavigationPage.BarFontFamily, Context.Assets);
					textView.SetText(element.CurrentPage.Title, TextView.BufferType.Normal);
                    textView.SetTypeface(myTypeface, Android.Graphics.TypefaceStyle.Normal);
                    // Only the first text view in the toolbar is changed.
                    break;
                }
            }
        }


        
    }
}
