/*
 * A Label subclass that adds a bindable HtmlLinkColor, blue by default.
 */
using Xamarin.Forms;

namespace AppTurismo.Controls
{
	public class HtmlTextView : Label
	{
		public static BindableProperty HtmlLinkColorProperty =
			BindableProperty.Create("HtmlLinkColor", typeof(Color), typeof(HtmlTextView), Color.Blue);

		public Color HtmlLinkColor
		{
			get => (Color)GetValue(HtmlLinkColorProperty);
			set => SetValue(HtmlLinkColorProperty, value);
		}
	}
}
