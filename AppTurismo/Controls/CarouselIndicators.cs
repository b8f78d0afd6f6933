/*
 * Draws carousel dot indicators as BoxViews in a horizontal stack inside a Grid. Setting
 * ItemsSource, IndicatorWidth or IndicatorHeight rebuilds the dots, one per item, and then
 * recolours them. Setting Position, IndicatorOpacity or either color only recolours the existing
 * dots. ItemsSource is enumerated once per rebuild and collection change events are not observed,
 * so items added to the same collection show no new dots until the property is set again.
 */
using System.Collections;
using Xamarin.Forms;

namespace AppTurismo.Controls
{
    /// <summary>
    /// One dot per item of ItemsSource; the dot at Position is shown in SelectedIndicatorColor
    /// (IndicatorColor when that is not set), the others in IndicatorColor at IndicatorOpacity
    /// </summary>
    public class CarouselIndicators : Grid
    {
        /// <summary>
        /// The default 0 selects the first dot. A Position outside 0 to count-1 leaves every dot
        /// unselected.
        /// </summary>
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselIndicators), 0, propertyChanged: OnIndicatorsChanged);

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselIndicators), null, propertyChanged: OnItemsChanged);

        /// <summary>
        /// Size changes rebuild the dots because a dot's size is set only when it is created.
        /// </summary>
        public static readonly BindableProperty IndicatorWidthProperty = BindableProperty.Create(nameof(IndicatorWidth), typeof(double), typeof(CarouselIndicators), 8.0, propertyChanged: OnItemsChanged);

        public static readonly BindableProperty IndicatorHeightProperty = BindableProperty.Create(nameof(IndicatorHeight), typeof(double), typeof(CarouselIndicators), 8.0, propertyChanged: OnItemsChanged);

        /// <summary>
        /// Applies to unselected dots only; the selected dot always has opacity 1.
        /// </summary>
        public static readonly BindableProperty IndicatorOpacityProperty = BindableProperty.Create(nameof(IndicatorOpacity), typeof(double), typeof(CarouselIndicators), 0.5, propertyChanged: OnIndicatorsChanged);

        public static readonly BindableProperty IndicatorColorProperty = BindableProperty.Create(nameof(IndicatorColor), typeof(Color), typeof(CarouselIndicators), Color.White, propertyChanged: OnIndicatorsChanged);

        /// <summary>
        /// The Transparent default has alpha 0, which OnIndicatorsChanged treats as "not set".
        /// </summary>
        public static readonly BindableProperty SelectedIndicatorColorProperty = BindableProperty.Create(nameof(SelectedIndicatorColor), typeof(Color), typeof(CarouselIndicators), Color.Transparent, propertyChanged: OnIndicatorsChanged);

        public int Position
        {
            get { return (int)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public double IndicatorWidth
        {
            get { return (double)GetValue(IndicatorWidthProperty); }
            set { SetValue(IndicatorWidthProperty, value); }
        }

        public double IndicatorHeight
        {
            get { return (double)GetValue(IndicatorHeightProperty); }
            set { SetValue(IndicatorHeightProperty, value); }
        }

        public double IndicatorOpacity
        {
            get { return (double)GetValue(IndicatorOpacityProperty); }
            set { SetValue(IndicatorOpacityProperty, value); }
        }

        public Color IndicatorColor
        {
            get { return (Color)GetValue(IndicatorColorProperty); }
            set { SetValue(IndicatorColorProperty, value); }
        }

        public Color SelectedIndicatorColor
        {
            get { return (Color)GetValue(SelectedIndicatorColorProperty); }
            set { SetValue(SelectedIndicatorColorProperty, value); }
        }

        /// <summary>
        /// Holds only BoxViews; OnIndicatorsChanged casts every child to BoxView.
        /// </summary>
        StackLayout indicators;

        public CarouselIndicators()
        {
            indicators = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            Children.Add(indicators);
        }

        static void OnItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as CarouselIndicators;
            // All dots are recreated instead of adding or removing the difference.
            control.indicators.Children.Clear();
            if (control.ItemsSource != null)
            {
                foreach (var item in control.ItemsSource)
                {
                    control.indicators.Children.Add(new BoxView
                    {
                        WidthRequest = control.IndicatorWidth,
                        HeightRequest = control.IndicatorHeight,
                        VerticalOptions = LayoutOptions.Center
                    });
                }
            }
            // New dots have no color or opacity set yet, so they are recoloured right away.
            OnIndicatorsChanged(bindable, oldValue, newValue);
        }

        static void OnIndicatorsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as CarouselIndicators;
            // Any nonzero alpha counts as set, even a half-transparent color. With the defaults
            // (Transparent and White), the selected dot is white like the others and only its
            // opacity, 1 against 0.5, sets it apart.
            var selectedColor = control.SelectedIndicatorColor.A > 0 ? control.SelectedIndicatorColor : control.IndicatorColor;
            for (var i = 0; i < control.indicators.Children.Count; i++)
            {
                // For example, with 4 items and Position 2, the third dot is drawn at opacity 1
                // and the other three at IndicatorOpacity.
                var selected = i == control.Position;
                control.indicators.Children[i].Opacity = selected ? 1 : control.IndicatorOpacity;
                ((BoxView)control.indicators.Children[i]).Color = selected ? selectedColor : control.IndicatorColor;
            }
        }
    }
}
