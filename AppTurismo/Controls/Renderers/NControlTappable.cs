/*
 * Draws a tappable shape and tracks touches to turn them into press and tap events. The fill,
 * border, corner radius and the corners to round are bindable, and any change to them redraws the
 * control. Draw builds a clockwise path in which each corner is either a curve or a square corner.
 * TouchesBegan, TouchesMoved, TouchesCancelled and TouchesEnded drive the Pressed flag. That flag
 * raises TapStart or TapEnd, selects the pressed fill and decides whether a touch ending raises
 * Tapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppTurismo.CustomRenderers;
using Xamarin.Forms;
using AppTurismo.Interfaces;

using NGraphics;
using Color = Xamarin.Forms.Color;

namespace AppTurismo.Controls
{
    /// <summary>
    /// Each single corner has a prime value and each group value is the product of its corners'
    /// primes. Draw tests a corner with a modulo check, e.g. Left = 14 = 2 × 7 is divisible by
    /// TopLeft and BottomLeft, and All = 210 = 2 × 3 × 5 × 7 is divisible by all four. None = 1 is
    /// divisible by none of them.
    /// </summary>
    enum Corner
    {
        None = 1,
        TopLeft = 2,
        TopRight = 3,
        BottomLeft = 7,
        BottomRight = 5,

        Left = 14,
        Right = 15,
        Top = 6,
        Bottom = 35,

        All = 210
    }

    class NControlTappable : XControl
    {
        #region Bindable Properties

        public static BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(NControlTappable), 0, BindingMode.OneWay, null, (bindable, oldValue, newValue) => (bindable as NControlTappable).Invalidate());

        public static BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(NControlTappable), Color.Transparent, BindingMode.OneWay, null, (bindable, oldValue, newValue) => (bindable as NControlTappable).Invalidate());

        public static BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(NControlTappable), Color.Transparent, BindingMode.OneWay, null, (bindable, oldValue, newValue) => (bindable as NControlTappable).Invalidate());

        public static BindableProperty BackgroundPressedColorProperty = BindableProperty.Create(nameof(BackgroundPressedColor), typeof(Color), typeof(NControlTappable), Color.Transparent, BindingMode.OneWay, null, (bindable, oldValue, newValue) => (bindable as NControlTappable).Invalidate());

        public static BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(int), typeof(NControlTappable), 1, BindingMode.OneWay, null, (bindable, oldValue, newValue) => (bindable as NControlTappable).Invalidate());

        public static BindableProperty CornerToRoundProperty = BindableProperty.Create(nameof(CornerToRound), typeof(Corner), typeof(NControlTappable), Corner.None, BindingMode.OneWay, null, (bindable, oldValue, newValue) => (bindable as NControlTappable).Invalidate());

        #endregion

        public int CornerRadius
        {
            get { return (int)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public Color BackgroundColor
        {
            get { return (Color)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        public Color BackgroundPressedColor
        {
            get { return (Color)GetValue(BackgroundPressedColorProperty); }
            set { SetValue(BackgroundPressedColorProperty, value); }
        }

        public int BorderWidth
        {
            get { return (int)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }

        public Corner CornerToRound
        {
            get { return (Corner)GetValue(CornerToRoundProperty); }
            set { SetValue(CornerToRoundProperty, value); }
        }

        public NControlTappable()
        {
            // The base view's background stays transparent so that only the drawn shape shows; the
            // BackgroundColor declared here feeds only the drawing brush.
            base.BackgroundColor = Color.Transparent;
        }

        public override void Draw(ICanvas canvas, Rect rect)
        {
            base.Draw(canvas, rect);

            // A transparent border colour means no pen, so no outline is drawn.
            var borderPen = BorderColor != Color.Transparent ?
                            new Pen(new NGraphics.Color(
                            BorderColor.R,
                            BorderColor.G,
                            BorderColor.B,
                            BorderColor.A), BorderWidth) :
                            null;

            // The pressed colour is used only while pressed and only when it has some opacity;
            // otherwise the normal background colour fills the shape.
            var backgroundBrush = !Pressed || BackgroundPressedColor.A <= 0? new SolidBrush(new NGraphics.Color(
                            BackgroundColor.R,
                            BackgroundColor.G,
                            BackgroundColor.B,
                            BackgroundColor.A)) :
                            new SolidBrush(new NGraphics.Color(
                            BackgroundPressedColor.R,
                            BackgroundPressedColor.G,
                            BackgroundPressedColor.B,
                            BackgroundPressedColor.A));

            var corner = (int)CornerToRound;
            float r = CornerRadius;
            // On Android the radius is multiplied by the screen density from IMainScreenInfo, e.g.
            // a radius of 10 at density 2 gives a curve of 20.
            if (Device.RuntimePlatform == Device.Android)
            {
                var density = DependencyService.Get<IMainScreenInfo>().GetDensity();
                r *= density;
            }

            // When the unscaled radius reaches the control's width or height, the whole rect is
            // drawn as an ellipse and no corners are built.
            if (CornerRadius >= Width || CornerRadius >= Height)
            {
                canvas.DrawEllipse(rect, borderPen, backgroundBrush);
                return;
            }
            var w = rect.Width;
            var h = rect.Height;
            var ops = new Queue<PathOp>();
            // The path starts just after the top-left corner and goes clockwise: top edge, right,
            // bottom, left, then back to (r, 0).
            ops.Enqueue(new MoveTo(r, 0));
            // E.g. CornerToRound = Right (15) gives 15 % 3 = 0, so the top-right corner is
            // rounded.
            if (corner % (int)Corner.TopRight == 0)
            {
                ops.Enqueue(new LineTo(w - r, 0));
                // The first control point equals the current point and the second is the square
                // corner, so the curve bends towards the corner and ends r down the right edge.
                ops.Enqueue(new CurveTo(new NGraphics.Point(w - r, 0), new NGraphics.Point(w, 0), new NGraphics.Point(w, r)));
            }
            else
            {
                ops.Enqueue(new LineTo(w, 0));
                ops.Enqueue(new LineTo(w, r));
            }
            if (corner % (int)Corner.BottomRight == 0)
            {
                ops.Enqueue(new LineTo(w, h - r));
                ops.Enqueue(new CurveTo(new NGraphics.Point(w, h - r), new NGraphics.Point(w, h), new NGraphics.Point(w - r, h)));
            }
            else
            {
                ops.Enqueue(new LineTo(w, h));
                ops.Enqueue(new LineTo(w - r, h));
            }
            if (corner % (int)Corner.BottomLeft == 0)
            {
                ops.Enqueue(new LineTo(r, h));
                ops.Enqueue(new CurveTo(new NGraphics.Point(r, h), new NGraphics.Point(0, h), new NGraphics.Point(0, h - r)));
            }
            else
            {
                ops.Enqueue(new LineTo(0, h));
                ops.Enqueue(new LineTo(0, h - r));
            }
            if (corner % (int)Corner.TopLeft == 0)
            {
                ops.Enqueue(new LineTo(0, r));
                ops.Enqueue(new CurveTo(new NGraphics.Point(0, r), new NGraphics.Point(0, 0), new NGraphics.Point(r, 0)));
            }
            else
            {
                // A square corner still ends at (r, 0), so the path closes where it started.
                ops.Enqueue(new LineTo(0, 0));
                ops.Enqueue(new LineTo(r, 0));
            }
            ops.Enqueue(new ClosePath());

            canvas.DrawPath(ops, borderPen, backgroundBrush);
        }

        bool _pressed;
        bool _enabled = true;

        public event EventHandler Tapped;
        public event EventHandler TapStart;
        public event EventHandler TapEnd;

        /// <summary>
        /// Events fire only when the value really changes, and each change redraws so the fill can
        /// switch to or from the pressed colour.
        /// </summary>
        public bool Pressed
        {
            get { return _pressed; }
            set
            {
                if (value == _pressed)
                    return;

                _pressed = value;
                if (Pressed)
                {
                    TapStart?.Invoke(this, null);
                }
                else
                {
                    TapEnd?.Invoke(this, null);
                }
                Invalidate();
            }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                // A disabled control is drawn at half opacity and lets touches pass through.
                Opacity = _enabled ? 1 : 0.5f;
                InputTransparent = !_enabled;
            }
        }

        public override bool TouchesBegan(IEnumerable<NGraphics.Point> points)
        {
            base.TouchesBegan(points);
            // An enabled control becomes pressed; a disabled one keeps its current state.
            Pressed = Pressed || Enabled;
            return true;
        }

        public override bool TouchesCancelled(IEnumerable<NGraphics.Point> points)
        {
            base.TouchesCancelled(points);
            // An enabled control leaves the pressed state, which raises TapEnd if it was pressed.
            Pressed = Pressed && !Enabled;
            return true;
        }

        public override bool TouchesEnded(IEnumerable<NGraphics.Point> points)
        {
            base.TouchesEnded(points);
            // Tapped fires only when the touch is still pressed, that is, it never left the bounds
            // and was not cancelled.
            if (Enabled && Pressed)
            {
                Focus();
                Tapped?.Invoke(this, new EventArgs());
                Pressed = false;
            }
            return true;
        }

        public override bool TouchesMoved(IEnumerable<NGraphics.Point> points)
        {
            base.TouchesMoved(points);
            if (Enabled)
            {
                // Only the first touch point is checked. Once the finger leaves the bounds the
                // press is cleared, and moving back in does not set it again.
                Pressed &= PointInBounds(points.First());
            }
            return true;
        }

        bool PointInBounds(NGraphics.Point p)
        {
            // Bounds are tested in the control's own coordinates, from zero up to but not
            // including its width and height.
            return p.X < Bounds.Width && p.Y < Bounds.Height && p.X >= 0 && p.Y >= 0;
        }
    }
}
