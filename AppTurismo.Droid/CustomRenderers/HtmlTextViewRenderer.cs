/*
 * Displays a Label's text as HTML on Android. The text is parsed with the legacy HTML mode into a
 * spannable when the element is attached and again whenever its Text changes. The native TextView
 * then gets a link movement method, so links inside the text react to taps.
 */
using Android.Content;
using AppTurismo.Controls;
using AppTurismo.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(HtmlTextView), typeof(HtmlTextViewRenderer))]
namespace AppTurismo.Droid.CustomRenderers
{
    /// <summary>
    /// Shows the text of an HtmlTextView as formatted HTML, with tappable links
    /// </summary>
    class HtmlTextViewRenderer : LabelRenderer
    {
        public HtmlTextViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            // The base call creates the native TextView, so the text can only be set after it.
            UpdateText();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Text is the only property that is parsed again. Running after the base handler makes
            // the parsed HTML the last text set on the control.
            if (e.PropertyName == Label.TextProperty.PropertyName)
            {
                UpdateText();
            }
        }

        void UpdateText()
        {
            // There is nothing to show while the renderer is detached or the text is null.
            if (Control == null || Element?.Text == null)
            {
                return;
            }

            Control.SetText(Android.Text.Html.FromHtml(Element.Text, Android.Text.FromHtmlOptions.ModeLegacy), Android.Widget.TextView.BufferType.Spannable);
            // Without LinkMovementMethod, URL spans are drawn as links, but tapping them does
            // nothing.
            Control.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
        }
    }
}
