/*
 * A Label with a plain, non-bindable LineHeight that defaults to 1.0.
 */
using Xamarin.Forms;

namespace AppTurismo.Controls
{
	public class LineHeightLabel : Label
	{
		public double LineHeight
		{
			get => _lineHeight;
			set => _lineHeight = value;
		}
		double _lineHeight = 1.0;
	}
}
