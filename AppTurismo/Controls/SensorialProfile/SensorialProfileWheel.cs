/*
 * Draws a three-ring selection wheel on a SkiaSharp canvas and lets the user turn each ring by
 * dragging. The wheel's center is on the left edge, so only the right half shows. Setting
 * RootLevel sizes the rings from a tree three levels deep and fills the innermost ring. Each
 * ring's selection then fills the next ring's values, and the outer ring's selection goes out
 * through SelectedProfile. A drag sets a ring's rotation directly and recomputes its selection on
 * every move. On release, BounceBack animates every ring toward the angle that puts its selected
 * item on the horizontal axis, where the arrows sit.
 */
using AppTurismo.Model.SensorialProfile;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;
using System.ComponentModel.Design;

namespace AppTurismo.Controls.SensorialProfile
{
    class SensorialProfileWheel : SKCanvasView
    {
        /// <summary>
        /// One full turn in radians. LimitAngle wraps angles into [0, PI2), and BounceBack uses it
        /// to turn the short way round.
        /// </summary>
        const float PI2 = (float)(Math.PI * 2.0);
        /// <summary>
        /// Conversion factors, because SkiaSharp arcs take degrees while the wheel keeps its angles
        /// in radians.
        /// </summary>
        const float RAD2DEG = (float)(180 / Math.PI);
        const float DEG2RAD = (float)(Math.PI / 180);

    #region properties
        public static readonly BindableProperty RootLevelProperty =
            BindableProperty.Create(propertyName: "RootLevel",
                                    returnType: typeof(SensorialProfileLevel),
                                    declaringType: typeof(SensorialProfileWheel),
                                    defaultValue: null,
                                    defaultBindingMode: BindingMode.OneWay,
                                    validateValue: null,
                                    propertyChanged: RootLevelChanged);

        /// <summary>
        /// OneWayToSource: the wheel writes the outer ring's current item into the bound source and
        /// never reads this property itself.
        /// </summary>
        public static readonly BindableProperty SelectedProfileProperty =
            BindableProperty.Create(propertyName: nameof(SelectedProfile),
                                    returnType: typeof(SensorialProfileLevel),
                                    declaringType: typeof(SensorialProfileWheel),
                                    defaultValue: null,
                                    defaultBindingMode: BindingMode.OneWayToSource);

        /// <summary>
        /// Rings from inner to outer. The constructor links them so each ring's selection feeds the
        /// next ring's values.
        /// </summary>
        private WheelLevel[] levels;
        private SKPoint wheelCenter;
        /// <summary>
        /// Boundary radii. Entry 0 is the center disc, and ring i lies between entries i and i+1.
        /// They are recomputed on every paint and also used for touch hit-testing, so touches
        /// before the first paint see zeros and fall into the no-ring case.
        /// </summary>
        private float[] radiuses;
        private SKPaint elementSeparatorPaint;
        private SKPaint circleSeparatorPaint;
        private SKPaint centerCirclePaint;
        private SKPaint backgroundPaint;
        private SKPaint wheelBorderPaint;
        private SKPaint arrowPaint;
        private SKPaint textPaint;
        private SKPaint textPaintSelected;
        private SKTypeface font;

        public SensorialProfileLevel RootLevel
        {
            get { return (SensorialProfileLevel)GetValue(RootLevelProperty); }
            set { SetValue(RootLevelProperty, value); }
        }
        public SensorialProfileLevel SelectedProfile
        {
            get { return (SensorialProfileLevel)GetValue(SelectedProfileProperty); }
            set { SetValue(SelectedProfileProperty, value); }
        }

        /// <summary>
        /// Upper limit for label text size in pixels; DrawText only shrinks text below it.
        /// </summary>
        private float textSize
        {
            get
            {
                return Device.RuntimePlatform == Device.iOS ? 40 : 30;
            }
        }

        /// <summary>
        /// Each ring gets as many slots as the largest group at its depth. The Max calls therefore
        /// need non-empty child lists at the first two depths. Example: four top-level items give
        /// ring 0 four slots of π/2 each. A null root skips this setup, and painting then draws
        /// only the background, arrows and circles.
        /// </summary>
        private static void RootLevelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var wheel = bindable as SensorialProfileWheel;
            if(wheel != null)
            {
                if(wheel.RootLevel != null)
                {
                    wheel.levels[0].separators = wheel.RootLevel.nextLevel.Count;
                    wheel.levels[1].separators = wheel.RootLevel.nextLevel.Max((l) => l.nextLevel.Count);
                    wheel.levels[2].separators = wheel.RootLevel.nextLevel.Max((l2) => l2.nextLevel.Max((l3) => l3.nextLevel.Count));
                    wheel.levels[0].separatorsAngle = (float)((Math.PI * 2) / wheel.levels[0].separators);
                    wheel.levels[1].separatorsAngle = (float)((Math.PI * 2) / wheel.levels[1].separators);
                    wheel.levels[2].separatorsAngle = (float)((Math.PI * 2) / wheel.levels[2].separators);
                    // This must come after the angles are set. Assigning values selects the middle
                    // item and cascades outward, and each ring's rotation is taken from
                    // targetRotation, which depends on separatorsAngle.
                    wheel.levels[0].values = wheel.RootLevel.nextLevel;
                }
                wheel.InvalidateSurface();
            }
        }
        #endregion

        /// <summary>
        /// Delay in milliseconds between BounceBack animation steps.
        /// </summary>
        private int frameTime = 15;
        /// <summary>
        /// Remaining angle in radians below which BounceBack snaps a ring onto its target instead
        /// of easing.
        /// </summary>
        private float minDelta = 0.005f;

        /// <summary>
        /// Links the rings and prepares the paints. The typeface comes from the
        /// regularLabelFontFamily application resource, which must exist because the dictionary
        /// indexer is used. Stroke widths are set at paint time, since they scale with the canvas.
        /// </summary>
        public SensorialProfileWheel()
        {
            levels = new WheelLevel[]
            {
                new WheelLevel(this),
                new WheelLevel(this),
                new WheelLevel(this),
            };
            levels[0].nextLevel = levels[1];
            levels[1].nextLevel = levels[2];

            radiuses = new float[4];

            EnableTouchEvents = true;
            font = SKTypeface.FromFamilyName(Application.Current.Resources["regularLabelFontFamily"] as OnPlatform<string>, SKTypefaceStyle.Normal);
            elementSeparatorPaint = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColor.Parse("EFEEF3"), IsAntialias = true };
            circleSeparatorPaint = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColor.Parse("EFEEF3"), IsAntialias = true };
            centerCirclePaint = new SKPaint { Style = SKPaintStyle.Fill, Color = SKColor.Parse("000000"), IsAntialias = true };
            backgroundPaint = new SKPaint { Style = SKPaintStyle.Fill, Color = SKColor.Parse("FFFFFF"), IsAntialias = true };
            wheelBorderPaint = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColor.Parse("000000"), IsAntialias = true };
            arrowPaint = new SKPaint { Style = SKPaintStyle.Fill, Color = SKColor.Parse("24B1CA"), IsAntialias = true };
            textPaint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                StrokeWidth = 1f,
                TextAlign = SKTextAlign.Center,
                TextSize = textSize,
                Color = SKColor.Parse("CECECE"),
                IsAntialias = true,
                Typeface = font
            };
            textPaintSelected = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                StrokeWidth = 1f,
                TextAlign = SKTextAlign.Center,
                TextSize = textSize,
                Color = SKColor.Parse("000000"),
                IsAntialias = true,
                Typeface = font
            };
        }

        /// <summary>
        /// Everything is sized from smallerSize, the lesser of half the height and the width,
        /// because the wheel is a half-disc centered on the left edge. Example with smallerSize
        /// 100: the separator width is 2 and the radii are 10, 39, 69 and 99, so the outer ring
        /// stays inside the view.
        /// </summary>
        protected override void OnPaintSurface(SKPaintSurfaceEventArgs args)
        {
            base.OnPaintSurface(args);

            SKImageInfo info = args.Info;
            SKCanvas canvas = args.Surface.Canvas;
            float smallerSize = Math.Min(info.Height / 2f, info.Width);
            float elementSeparatorW = smallerSize * 0.02f;
            float elementSeparatorH = elementSeparatorW * 0.5f;
            float arrowBase = elementSeparatorW * 2.5f;
            float arrowHeight = elementSeparatorW * 4.0f;

            radiuses[0] = smallerSize * 0.1f;
            radiuses[1] = radiuses[0] + smallerSize * 0.3f - elementSeparatorW/2f;
            radiuses[2] = radiuses[1] + smallerSize * 0.3f;
            radiuses[3] = radiuses[2] + smallerSize * 0.3f;

            canvas.Clear();

            elementSeparatorPaint.StrokeWidth = elementSeparatorH;
            circleSeparatorPaint.StrokeWidth = elementSeparatorW;
            wheelBorderPaint.StrokeWidth = elementSeparatorW;
            // The center sits at x = 0, so angle 0 points right into the middle of the visible
            // half.
            wheelCenter = new SKPoint(0, info.Height / 2f);
            canvas.DrawCircle(wheelCenter, radiuses[3], backgroundPaint);

            // Rings are drawn between the background fill and the circles, so the ring borders and
            // the black center disc cover the separator ends.
            if(RootLevel != null)
            {
                Vector2 angleVector = new Vector2(0, 0);
                int index = 0;
                for (int level = 0; level < levels.Length; level++)
                {
                    for (index = 0; index < levels[level].separators; index++)
                    {
                        // An item sits at index·separatorsAngle plus the ring's rotation. At
                        // targetRotation the selected item lands at 0, on the arrow. Example: four
                        // items, selected 2 and rotation π give 2·π/2 + π = 2π, which wraps to 0.
                        float radAngle = LimitAngle(index * levels[level].separatorsAngle + levels[level].rotation);
                        float halfAngle = levels[level].separatorsAngle / 2f;
                        // The separator is drawn half a slot past the item angle, so each item is
                        // centered between two separators.
                        angleVector.X = (float)Math.Cos(radAngle + halfAngle);
                        angleVector.Y = (float)Math.Sin(radAngle + halfAngle);
                        canvas.DrawLine(angleVector.pointAlong(wheelCenter, radiuses[level]), angleVector.pointAlong(wheelCenter, radiuses[level + 1]), elementSeparatorPaint);
                        // A ring has as many slots as the largest group at that depth, so the
                        // current values may fill only some of them; the rest stay blank.
                        if(index < levels[level].values.Count)
                        {
                            // Text sits 70% of the way out across the ring, and the selected item
                            // uses the black paint.
                            DrawText(levels[level].values[index].description, canvas, wheelCenter, radAngle, (radiuses[level + 1] - radiuses[level]) * .7f + radiuses[level], levels[level].separatorsAngle, (index == levels[level].selected) ? textPaintSelected : textPaint);
                        }
                    }
                }
            }

            // The arrows point right along the horizontal axis at the inner edge of each ring,
            // marking where a selected item comes to rest.
            DrawTriangle(canvas, new SKPoint(radiuses[0] - elementSeparatorW / 2f, wheelCenter.Y), arrowBase, arrowHeight, arrowPaint);
            DrawTriangle(canvas, new SKPoint(radiuses[1], wheelCenter.Y), arrowBase, arrowHeight, arrowPaint);
            DrawTriangle(canvas, new SKPoint(radiuses[2], wheelCenter.Y), arrowBase, arrowHeight, arrowPaint);

            // Circles come last so the borders and the filled center disc lie over the drawn
            // content.
            canvas.DrawCircle(wheelCenter, radiuses[3], wheelBorderPaint);
            canvas.DrawCircle(wheelCenter, radiuses[2], circleSeparatorPaint);
            canvas.DrawCircle(wheelCenter, radiuses[1], circleSeparatorPaint);
            canvas.DrawCircle(wheelCenter, radiuses[0], centerCirclePaint);
        }

        /// <summary>
        /// Draws an isosceles triangle whose base of length b stands vertically at center.X and
        /// whose apex lies h to the right, so it points outward along angle 0.
        /// </summary>
        private void DrawTriangle(SKCanvas canvas, SKPoint center, float b, float h, SKPaint paint)
        {
            SKPath path = new SKPath();
            SKPoint P1 = new SKPoint(center.X, center.Y + b/2f);
            SKPoint P2 = new SKPoint(center.X + h, center.Y);
            SKPoint P3 = new SKPoint(center.X, center.Y - b/2f);
            path.MoveTo(P1);
            path.LineTo(P2);
            path.LineTo(P3);
            path.Close();
            canvas.DrawPath(path, paint);
            path.Dispose();
        }

        /// <summary>
        /// Fits multi-line text into one ring slot, drawing each line along an arc centered on
        /// angle.
        /// </summary>
        private void DrawText(string text, SKCanvas canvas, SKPoint center, float angle, float distance, float cellRadians, SKPaint paint)
        {
            // Turns the two-character sequence backslash-n in the data into a real line break.
            text = text.Replace("\\n", "\n");
            string[] lines = text.Split('\n');
            // Uses only 90% of the slot width, leaving a margin before the separators.
            cellRadians *= 0.9f;

            // The paint is shared across calls, so its size is reset here each time before
            // measuring and drawing.
            paint.TextSize = 100;
            float maxlength = lines.Max((l) =>
            {
                return paint.MeasureText(l);
            });
            // Scales the size measured at 100 so the widest line fits the slot's arc. Example:
            // distance 200, cellRadians 0.5 and a widest line of 500 give 628·200/(2π/0.5)/500 ≈
            // 20. At size 20 that line is about 100 long, on an arc of 200·0.5 = 100.
            paint.TextSize = Math.Min(textSize, 628f * distance / (float)((Math.PI * 2) / cellRadians) / maxlength);

            foreach (string s in lines)
            {
                SKPath path = new SKPath();
                // The arc spans the slot centered on angle, converted to degrees for Skia.
                path.AddArc(new SKRect() { Size = new SKSize(distance * 2f, distance * 2f), Location = new SKPoint(center.X - distance, center.Y - distance) },
                    (angle - cellRadians / 2) * RAD2DEG,
                    cellRadians * RAD2DEG);
                canvas.DrawTextOnPath(s, path, SKPoint.Empty, paint);
                path.Dispose();
                // Puts the next line on an arc one text size closer to the center.
                distance -= paint.TextSize;
            }
        }
        #region touchability
        /// <summary>
        /// Marking each event as handled keeps the view receiving the rest of the gesture's move
        /// and release events.
        /// </summary>
        protected override void OnTouch(SKTouchEventArgs e)
        {
            base.OnTouch(e);
            
            switch (e.ActionType)
            {
                case SKTouchAction.Pressed:
                    ProcessTouchStart(e.Location);
                    break;
                case SKTouchAction.Moved:
                    ProcessTouchMovement(e.Location);
                    break;
                case SKTouchAction.Released:
                case SKTouchAction.Cancelled:
                    // Clearing touching lets the BounceBack loop run; a new press stops it by
                    // setting touching again.
                    touching = false;
                    BounceBack();
                    break;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Eases every ring toward targetRotation, one step per frame, until all rings are in place
        /// or a new touch starts. The difference is wrapped by one turn into [-π, π] so the ring
        /// turns the short way. Each step covers 17.5% of what remains. From 1 rad, about 28 steps
        /// of roughly 15 ms bring the remainder under minDelta.
        /// </summary>
        private async void BounceBack()
        {
            float delta = 0f;
            while(!touching && !IsWheelInPlace)
            {
                foreach(WheelLevel item in levels)
                {
                    if(item.targetRotation != item.rotation)
                    {
                        delta = item.targetRotation - item.rotation;
                        if (delta > Math.PI)
                            delta -= PI2;
                        else if(delta < -Math.PI)
                            delta += PI2;

                        // Below minDelta the ring snaps exactly onto the target. IsWheelInPlace
                        // needs this exact equality for the loop to end.
                        if (Math.Abs(delta) > minDelta)
                        {
                            delta *= 0.175f;
                            item.rotation = item.rotation + delta;
                        }
                        else
                            item.rotation = item.targetRotation;
                    }
                }
                InvalidateSurface();
                await Task.Delay(frameTime);
            }
        }

        /// <summary>
        /// Uses exact float equality, which holds once BounceBack's snap step assigns the target.
        /// </summary>
        private bool IsWheelInPlace
        {
            get
            {
                foreach(WheelLevel item in levels)
                {
                    if (item.targetRotation != item.rotation)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// True while a drag on one of the rings is in progress; BounceBack runs only while it is
        /// false.
        /// </summary>
        private bool touching;
        /// <summary>
        /// Drag origin and the ring's rotation at press time. Moves compute an absolute angle from
        /// these, so errors do not build up across move events.
        /// </summary>
        private SKPoint startingTouchPoint;
        private float startRotation;
        /// <summary>
        /// Index of the dragged ring, or -1 when the press was outside the wheel.
        /// </summary>
        private int rotatingWheel = -1;
        /// <summary>
        /// Triangle side lengths for the law of cosines: center to start, center to current point,
        /// and start to current point.
        /// </summary>
        private double p12, p13, p23;
        /// <summary>
        /// Hit-tests by distance from wheelCenter against the ring radii. A press inside the center
        /// disc returns before touching is set, and a press beyond the outer radius clears it, so
        /// neither rotates a ring.
        /// </summary>
        private void ProcessTouchStart(SKPoint location)
        {
            double distanceToWheelCenter = Length(wheelCenter, location);
            if (distanceToWheelCenter < radiuses[0])
                return;
            startingTouchPoint = location;
            touching = true;
            
            if(distanceToWheelCenter < radiuses[1])
            {
                rotatingWheel = 0;
                startRotation = levels[0].rotation;
            }
            else if(distanceToWheelCenter < radiuses[2])
            {
                rotatingWheel = 1;
                startRotation = levels[1].rotation;
            }
            else if(distanceToWheelCenter < radiuses[3])
            {
                rotatingWheel = 2;
                startRotation = levels[2].rotation;
            }
            else
            {
                rotatingWheel = -1;
                touching = false;
            }
        }

        private void ProcessTouchMovement(SKPoint location)
        {
            if (!touching)
                return;

            p12 = Length(wheelCenter, startingTouchPoint);
            p13 = Length(wheelCenter, location);
            p23 = Length(startingTouchPoint, location);

            double topCos = Math.Pow(p12, 2) + Math.Pow(p13, 2) - Math.Pow(p23, 2);
            double bottomCos = 2 * p12 * p13;
            // Law of cosines, with the ratio clamped to [-1, 1] so rounding cannot push Acos out
            // of its domain. Example: start 100 right of center and current point 100 below give
            // sides 100, 100 and 141.4. The ratio is 0, so the angle is π/2.
            double angle = Math.Acos(Math.Max(-1.0, Math.Min(1.0, topCos / bottomCos)));
            // Acos gives only the size of the angle, so comparing sines (Y over distance) gives
            // the direction. This works because the visible half keeps angles in [-π/2, π/2].
            // Canvas Y grows downward, so dragging down gives a positive angle, matching the
            // drawing.
            if (((startingTouchPoint.Y - wheelCenter.Y) / p12) > ((location.Y - wheelCenter.Y) / p13))
                angle = -angle;

            levels[rotatingWheel].rotation = startRotation + (float)angle;
            // Selection updates live during the drag. A change on an inner ring resets the rings
            // outside it, and the outer ring pushes SelectedProfile.
            levels[rotatingWheel].setSelectedFromRotation();

            InvalidateSurface();
        }
        #endregion
        #region math

        private double Length(SKPoint p1, SKPoint p2)
        {
            return Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
        }

        /// <summary>
        /// Wraps an angle into [0, 2π) by adding or removing whole turns. Example: -π/2 becomes
        /// 3π/2.
        /// </summary>
        public static float LimitAngle(float angle)
        {
            while (angle >= PI2)
                angle -= PI2;
            while (angle < 0)
                angle += PI2;
            return angle;
        }

        /// <summary>
        /// Wraps each ring's stored rotation into [0, 2π).
        /// </summary>
        private void LimitWheelAngles()
        {
            levels[0].rotation = LimitAngle(levels[0].rotation);
            levels[1].rotation = LimitAngle(levels[1].rotation);
            levels[2].rotation = LimitAngle(levels[2].rotation);
        }

        /// <summary>
        /// State of one ring: slot count and slot angle, current rotation, selected index and the
        /// items it shows. nextLevel links to the ring outside it.
        /// </summary>
        private class WheelLevel
        {
            private SensorialProfileWheel wheel;
            public int separators;
            public float separatorsAngle;
            public float rotation;
            private int _selected;
            private List<SensorialProfileLevel> _values;
            public WheelLevel nextLevel;

            public WheelLevel(SensorialProfileWheel wheel)
            {
                this.wheel = wheel;
            }

            /// <summary>
            /// Ignores repeated values and indices past the current values. A change on an inner
            /// ring replaces the next ring's values with the chosen item's children, which resets
            /// that ring in turn. Only the last ring writes SelectedProfile.
            /// </summary>
            public int selected
            {
                get { return _selected; }
                set
                {
                    if (_selected == value || value >= values.Count)
                        return;
                    _selected = value;
                    if (nextLevel != null)
                    {
                        nextLevel.values = values[_selected].nextLevel;
                        return;
                    }
                    wheel.SelectedProfile = selectedValue;
                }
            }

            /// <summary>
            /// Needs a valid selection; an empty values list leaves selected at -1.
            /// </summary>
            public SensorialProfileLevel selectedValue
            {
                get { return values[selected]; }
            }

            /// <summary>
            /// Setting _selected to -1 first makes the middle-index assignment count as a change,
            /// so the cascade and SelectedProfile update run even if the index matches the old one.
            /// Example: five items select index 2. The ring then jumps to its target with no
            /// animation. Null stores the null and keeps the old selection and rotation.
            /// </summary>
            public List<SensorialProfileLevel> values
            {
                get { return _values; }
                set
                {
                    _values = value;
                    if (_values == null)
                        return;
                    _selected = -1;
                    selected = _values.Count / 2;
                    rotation = targetRotation;
                }
            }

            /// <summary>
            /// Rotation that brings the selected item to angle 0. Example: slot angle π/2 and
            /// selected 1 give -π/2, which wraps to 3π/2.
            /// </summary>
            public float targetRotation
            {
                get { return LimitAngle(selected * -separatorsAngle); }
            }

            /// <summary>
            /// Inverse of targetRotation: picks the slot whose span contains angle 0. Example: slot
            /// angle π/2 and rotation 3.0 give -3.0 + 0.785, which wraps to 4.068; dividing by
            /// 1.571 gives 2.59, so slot 2. The setter ignores slots past the current values.
            /// </summary>
            public void setSelectedFromRotation()
            {
                float halfAngle = separatorsAngle / 2f;
                selected = (int)Math.Floor(LimitAngle(-rotation + halfAngle) / separatorsAngle);
            }
        }

        /// <summary>
        /// Unit direction used to place points at a given radius from the wheel center.
        /// </summary>
        private struct Vector2
        {
            public float X;
            public float Y;

            public Vector2(float X, float Y)
            {
                this.X = X;
                this.Y = Y;
            }

            public SKPoint pointAlong(SKPoint center, float distance)
            {
                return new SKPoint(X * distance + center.X, Y * distance + center.Y);
            }
        }
        #endregion
    }
}
