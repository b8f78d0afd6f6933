/*
 * Draws an ellipse that fills the drawing rectangle, either filled with Color or outlined with a
 * 1-unit pen. Changing Color or Filled invalidates the control so it is drawn again. A rectangle
 * that is not square gives an oval, and the Transparent default draws nothing visible.
 */
using AppTurismo.CustomRenderers;
using NGraphics;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace AppTurismo.Controls
{
    /// <summary>
    /// Circle (filled or outlined) drawn behind its content
    /// </summary>
    public class CircleControl : XControl
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(CircleControl), Color.Transparent, propertyChanged: (bindable, oldValue, newValue) => (bindable as CircleControl).Invalidate());

        public static readonly BindableProperty FilledProperty = BindableProperty.Create(nameof(Filled), typeof(bool), typeof(CircleControl), false, propertyChanged: (bindable, oldValue, newValue) => (bindable as CircleControl).Invalidate());

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public bool Filled
        {
            get { return (bool)GetValue(FilledProperty); }
            set { SetValue(FilledProperty, value); }
        }

        public override void Draw(ICanvas canvas, Rect rect)
        {
            // The base drawing comes first, so the ellipse is painted on top of it.
            base.Draw(canvas, rect);

            // Components are passed as Xamarin.Forms stores them, as doubles from 0 to 1.
            var color = new NGraphics.Color(Color.R, Color.G, Color.B, Color.A);
            if (Filled)
                canvas.DrawEllipse(rect, null, new SolidBrush(color));
            else
                canvas.DrawEllipse(rect, new Pen(color, 1));
        }
    }
}
