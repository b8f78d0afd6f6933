/*
 * Renders ExtendedLabel on Android with two options: shrinking the text to fit a set number of
 * lines through AutofitHelper, or showing Text as HTML. When a label is attached, auto-resize is
 * checked first, and the HTML branch runs only when auto-resize is off. UpdateText parses the HTML
 * only when HtmlFormatted is set. It gives bold and italic ranges the label's font family and
 * makes links tappable. It runs again on every Text change, so the formatting survives updates.
 */
using Android.Content;
using Android.OS;
using AppTurismo.Controls;
using AppTurismo.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ME.Grantland.Widget;



[assembly: ExportRenderer(typeof(ExtendedLabel), typeof(ExtendedLabelRenderer))]
namespace AppTurismo.Droid.CustomRenderers
{
    class ExtendedLabelRenderer : LabelRenderer
    {
        public ExtendedLabelRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            // AutoResize takes precedence, but its branch also calls UpdateText, so a label with
            // both options set gets HTML text that is also auto-fitted.
            if (Control != null && ((Element as ExtendedLabel).AutoResize))
            {
                // Any failure while setting up autofit is swallowed, and the label keeps its
                // normal sizing.
                try
                {
                    Control.SetMaxLines((Element as ExtendedLabel).AutoResizeLines);
                    UpdateText();
                    var autofit = AutofitHelper.Create(Control);
                    // A minimum size of 0 lets the helper shrink the text as far as needed to fit
                    // the line limit.
                    autofit.SetMinTextSize(0);
                   
                }
                catch
                {

                }
            }
            else if (Control != null && ((Element as ExtendedLabel).HtmlFormatted))
            {
                UpdateText();
            }
        }

        [Java.Lang.SuppressWarningsAttribute]
        void UpdateText()
        {
            var extendedLabel = Element as ExtendedLabel;
            if (extendedLabel != null && Control != null)
            {

                // Plain text or a null Text leaves whatever the base renderer already set.
                if (!extendedLabel.HtmlFormatted || extendedLabel.Text == null)
                {
                    return;
                }

                Android.Text.SpannableString spannable;

#pragma warning disable XA0051 // Use the non-obsolete Html.FromHtml(string) method overload for an improved experience on newer Android versions
                // API 24 and later use the overload with flags, and legacy mode keeps the same
                // block spacing as the single-argument method used on older versions.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
                {
                    spannable = new Android.Text.SpannableString(Android.Text.Html.FromHtml(extendedLabel.Text, Android.Text.FromHtmlOptions.ModeLegacy));
                }
                else
                {
                    spannable = new Android.Text.SpannableString(Android.Text.Html.FromHtml(extendedLabel.Text));
                }
#pragma warning restore XA0051 // Use the non-obsolete Html.FromHtml(string) method overload for an improved experience on newer Android versions

                // Only StyleSpan ranges, which come from tags such as b or i, get the custom
                // typeface; for "<b>Hi</b> there" only characters 0 to 2 change font.
                if (extendedLabel.FontFamily != null)
                {
                    var spans = spannable.GetSpans(0, spannable.Length(), Java.Lang.Class.FromType(typeof(Android.Text.Style.StyleSpan)));
                    foreach (var span in spans)
                    {
                        int start = spannable.GetSpanStart(span);
                        int end = spannable.GetSpanEnd(span);

                        // ExclusiveExclusive keeps the span from growing when text is inserted at
                        // its edges; the font is loaded once per span.
                        spannable.SetSpan(new Utils.CustomTypefaceSpan(extendedLabel.FontFamily, Utils.FontLoader.LoadFont(extendedLabel.FontFamily, Context.Assets)), start, end, Android.Text.SpanTypes.ExclusiveExclusive);
                    }
                }

                Control.SetText(spannable, Android.Widget.TextView.BufferType.Spannable);
                // LinkMovementMethod makes the URL spans from anchor tags respond to taps.
                Control.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Only Text changes reformat the HTML; other property changes go to the base renderer
            // alone.
            if (e.PropertyName == "Text")
            {
                UpdateText();
            }
        }
    }
}
