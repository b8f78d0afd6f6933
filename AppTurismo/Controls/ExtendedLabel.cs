/*
 * A Label subclass that adds bindable flags for HTML formatting and auto-resizing, plus a line
 * count that defaults to 1. Every property change invalidates the measure so the layout measures
 * the label again.
 */
using Xamarin.Forms;

namespace AppTurismo.Controls
{
	public class ExtendedLabel : Label
	{
		public static BindableProperty HtmlFormattedProperty =
			BindableProperty.Create("HtmlFormatted", typeof(bool), typeof(ExtendedLabel), false);

		public bool HtmlFormatted
		{
			get => (bool)GetValue(HtmlFormattedProperty);
			set => SetValue(HtmlFormattedProperty, value);
		}

		public static BindableProperty AutoResizeProperty =
			BindableProperty.Create("AutoResize", typeof(bool), typeof(ExtendedLabel), false);

		public bool AutoResize
		{
			get => (bool)GetValue(AutoResizeProperty);
			set => SetValue(AutoResizeProperty, value);
		}

		public static BindableProperty AutoResizeLinesProperty =
			BindableProperty.Create("AutoResizeLines", typeof(int), typeof(ExtendedLabel), 1);

		public int AutoResizeLines
		{
			get => (int)GetValue(AutoResizeLinesProperty);
			set => SetValue(AutoResizeLinesProperty, value);
		}

		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			// This runs after every property change, not only the three added here, so any text or
			// style change also forces a re-measure.
			this.InvalidateMeasure();
		}
	}
}
