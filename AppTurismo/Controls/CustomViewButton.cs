/*
 * A tappable control that hosts its children in an inner Grid and runs a bound ICommand when
 * tapped. A transparent BoxView overlay tints the whole area while it is pressed. The Columns and
 * Rows strings are parsed into the grid's definitions, and the overlay is then re-added so it
 * spans every column and row. The Command property follows CanExecuteChanged to keep Enabled in
 * step, and OnPropertyChanged copies IsEnabled into the same flag. An optional BaseAspect sets the
 * background and recolours Label children, both when the aspect changes and whenever a child is
 * added.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using AppTurismo.Model.AspectDefinitions;
using NControl.Abstractions;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace AppTurismo.Controls
{
    /// <summary>
    /// Child elements declared in XAML go into Children, which is the inner grid's child list
    /// rather than the control's Content.
    /// </summary>
    [ContentProperty("Children")]
    class CustomViewButton : NControlTappable
    {
        #region PROPERTIES
        /// <summary>
        /// This is the tint the overlay shows while a tap is in progress; the default is mid grey
        /// at 25% opacity.
        /// </summary>
        public static readonly BindableProperty OverlayColorPressedProperty = BindableProperty.Create("OverlayColorPressed", typeof(Color), typeof(CustomViewButton), new Color(0.5, 0.5, 0.5, 0.25), BindingMode.OneWay);
        public Color OverlayColorPressed
        {
            get { return (Color)GetValue(OverlayColorPressedProperty); }
            set { SetValue(OverlayColorPressedProperty, value); }
        }

        /// <summary>
        /// On change, the previous command's CanExecuteChanged is unhooked and the new one is
        /// hooked, so Enabled follows the current command, and the first CanExecute result is
        /// applied at once. Setting null only unhooks and leaves Enabled as it was.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(CustomViewButton), null, BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            var view = bindable as CustomViewButton;
            if (oldValue is ICommand oldCommand)
                oldCommand.CanExecuteChanged -= view.Command_CanExecuteChanged;
            var command = newValue as ICommand;
            if (command != null)
            {
                command.CanExecuteChanged += view.Command_CanExecuteChanged;
                view.Enabled = command.CanExecute(view.CommandParameter);
            }
        });

        /// <summary>
        /// This re-evaluates against the current CommandParameter, so changing the parameter alone
        /// does not refresh Enabled until the command raises this event.
        /// </summary>
        void Command_CanExecuteChanged(object sender, EventArgs e)
        {
            Enabled = Command.CanExecute(CommandParameter);
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(CustomViewButton), null, BindingMode.OneWay);
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }


        /// <summary>
        /// The inner layout receives every child; ColumnSpacing, ColumnDefinitions and
        /// RowDefinitions below forward straight to it.
        /// </summary>
        protected Grid grid;
        public double ColumnSpacing
        {
            get => grid.ColumnSpacing;
            set => grid.ColumnSpacing = value;
        }

        public ColumnDefinitionCollection ColumnDefinitions {
            get => grid.ColumnDefinitions;
            set => grid.ColumnDefinitions = value;
        }

        public RowDefinitionCollection RowDefinitions {
            get => grid.RowDefinitions;
            set => grid.RowDefinitions = value;
        }

        /// <summary>
        /// When this is set before Columns, the parsed column count must equal it or the Columns
        /// change throws; null skips the check.
        /// </summary>
        public int? ColumnsNumber { get; set; }

        public int? RowsNumber { get; set; }


        /// <summary>
        /// The overlay is input-transparent, so it never takes touches; it only shows
        /// OverlayColorPressed during a press.
        /// </summary>
        protected BoxView overlay;
        public Grid.IGridList<View> Children => grid.Children;


        public static readonly BindableProperty AspectProperty = BindableProperty.Create("Aspect", typeof(BaseAspect), typeof(CustomViewButton), null, BindingMode.OneWay, propertyChanged: UpdateGeneralAspect);
        public BaseAspect Aspect
        {
            get { return (BaseAspect)GetValue(AspectProperty); }
            set { SetValue(AspectProperty, value); }
        }

        public static BindableProperty ColumnsProperty = BindableProperty.Create("Columns", typeof(string), typeof(CustomViewButton), null, BindingMode.OneWay, propertyChanged: ColumnsPropertyChanged);
        public string Columns
        {
            get => GetValue(ColumnsProperty) as string;
            set => SetValue(ColumnsProperty, value);
        }
        /// <summary>
        /// Parses a comma-separated list where each entry is Auto, a star weight or an absolute
        /// size. For example, "Auto, 2*, *, 140" gives Auto, 2-star, 1-star and 140 units. Blank
        /// input or an unchanged string is ignored, so the default single star column stays.
        /// </summary>
        static void ColumnsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var col = newValue as string;
            var oldCol = oldValue as string;
            var view = bindable as CustomViewButton;
            if (string.IsNullOrWhiteSpace(col) || oldCol == col)
                return;

            view.grid.ColumnDefinitions.Clear();
            foreach (var c in col.Split(','))
            {
                // Any entry containing Auto becomes Auto. A star entry takes the text before the
                // asterisk as its weight, parsed invariantly so "1.5*" means 1.5 in any culture;
                // an empty prefix means 1.
                if (c.Contains("Auto"))
                    view.grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Auto) });
                else if (c.Contains("*"))
                {
                    var star = c.IndexOf('*');
                    var weight = c.Remove(star);
                    view.grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(string.IsNullOrWhiteSpace(weight) ? 1 : double.Parse(weight, CultureInfo.InvariantCulture), GridUnitType.Star) });
                }
                else
                    view.grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(double.Parse(c, CultureInfo.InvariantCulture), GridUnitType.Absolute) });
            }
            if (view.ColumnsNumber != null && view.ColumnsNumber != view.ColumnDefinitions.Count)
                throw new InvalidOperationException("Columns number must match the value indicated in ColumnsNumber property");

            // The overlay is removed and re-added so it is last in the child list, drawn on top,
            // and spans the new column and row counts. ForceLayout then applies the new
            // definitions.
            view.Children.Remove(view.overlay);
            view.Children.Add(view.overlay, 0, view.grid.ColumnDefinitions.Count, 0, view.grid.RowDefinitions.Count);
            view.grid.ForceLayout();
        }

        public static BindableProperty RowsProperty = BindableProperty.Create("Rows", typeof(string), typeof(CustomViewButton), null, BindingMode.OneWay, propertyChanged: RowsPropertyChanged);
        public string Rows
        {
            get => GetValue(RowsProperty) as string;
            set => SetValue(RowsProperty, value);
        }

        /// <summary>
        /// This uses the same parsing as ColumnsPropertyChanged, applied to heights. For "3*, 2*"
        /// the second entry is " 2*", and double.Parse accepts the leading space, so the rows split
        /// the height 3:2.
        /// </summary>
        static void RowsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var row = newValue as string;
            var oldRow = oldValue as string;
            var view = bindable as CustomViewButton;
            if (string.IsNullOrWhiteSpace(row) || oldRow == row)
                return;

            view.grid.RowDefinitions.Clear();
            foreach (var c in row.Split(','))
            {
                if (c.Contains("Auto"))
                    view.grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) });
                else if (c.Contains("*"))
                {
                    var star = c.IndexOf('*');
                    var weight = c.Remove(star);
                    view.grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(string.IsNullOrWhiteSpace(weight) ? 1 : double.Parse(weight, CultureInfo.InvariantCulture), GridUnitType.Star) });
                }
                else
                    view.grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(double.Parse(c, CultureInfo.InvariantCulture), GridUnitType.Absolute) });
            }
            // When RowsNumber is set before Rows, it must match the parsed row count or this
            // throws.
            if (view.RowsNumber != null && view.RowsNumber != view.RowDefinitions.Count)
                throw new InvalidOperationException("Rows number must match the value indicated in RowsNumber property");

            view.Children.Remove(view.overlay);
            view.Children.Add(view.overlay, 0, view.grid.ColumnDefinitions.Count, 0, view.grid.RowDefinitions.Count);
            view.grid.ForceLayout();
        }



        /// <summary>
        /// These alias Grid's attached properties, so children can be placed with
        /// CustomViewButton.Row, Column and the span properties. The values land on the same
        /// properties the inner grid reads.
        /// </summary>
        public static readonly BindableProperty RowProperty = Grid.RowProperty;

        public static int GetRow(BindableObject view)
        {
            return Grid.GetRow(view);
        }
        public static void SetRow(BindableObject view, int value)
        {
            Grid.SetRow(view, value);
        }

        public static readonly BindableProperty RowSpanProperty = Grid.RowSpanProperty;

        public static int GetRowSpan(BindableObject view)
        {
            return Grid.GetRowSpan(view);
        }
        public static void SetRowSpan(BindableObject view, int value)
        {
            Grid.SetRowSpan(view, value);
        }


        public static readonly BindableProperty ColumnProperty = Grid.ColumnProperty;
        public static int GetColumn(BindableObject view)
        {
            return Grid.GetColumn(view);
        }
        public static void SetColumn(BindableObject view, int value)
        {
            Grid.SetColumn(view, value);
        }

        public static readonly BindableProperty ColumnSpanProperty = Grid.ColumnSpanProperty;

        public static int GetColumnSpan(BindableObject view)
        {
            return Grid.GetColumnSpan(view);
        }
        public static void SetColumnSpan(BindableObject view, int value)
        {
            Grid.SetColumnSpan(view, value);
        }
        #endregion


        #region CONSTRUCTORS
        /// <summary>
        /// Builds the grid with one star row and one star column and adds the overlay first, then
        /// wires tap handling and child checks.
        /// </summary>
        public CustomViewButton() : base()
        {
            this.overlay = new BoxView { BackgroundColor = Color.Transparent, InputTransparent = true };
            this.grid = new Grid
            {
                Padding = 0,
                Margin = 0,
                ColumnSpacing = 0,
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,

                RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = new GridLength(1, GridUnitType.Star)}},
                ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } }
            };
            this.grid.Children.Add(this.overlay);
            this.Content = this.grid;
            // The command runs only if CanExecute still allows it at tap time, and it receives
            // CommandParameter.
            this.Tapped += (sender, e) => {
                if (Command != null && Command.CanExecute(CommandParameter))
                {
                    Command.Execute(CommandParameter);
                }
            };
            // Children added after the overlay would sit above it, so the overlay is moved to the
            // end of the list before it is tinted.
            this.TapStart += (sender, e) => {
                if (this.grid.Children[this.grid.Children.Count - 1] != this.overlay)
                {
                    this.grid.RaiseChild(this.overlay);
                }
                overlay.BackgroundColor = OverlayColorPressed;
            };
            // The 100 ms delay keeps the tint visible briefly after release, so even a quick tap
            // shows feedback.
            this.TapEnd += async (sender, e) => {
                await System.Threading.Tasks.Task.Delay(100);
                overlay.BackgroundColor = Color.Transparent;
            };
            // Every child except the overlay must be a View, otherwise this throws. New children
            // get the current Aspect, so late additions match earlier ones.
            this.grid.ChildAdded += (sender, e) => {
                if (e.Element == this.overlay)
                    return;
                var v = e.Element as View;
                if (v == null)
                    throw new ArgumentException("CustomViewButton children must be of type View");

                if (Aspect != null)
                    UpdateElementAspect(v);

            };

        }
        #endregion

        #region METHODS
        /// <summary>
        /// This is the property-changed callback for Aspect: it copies the aspect's BackgroundColor
        /// to the control and restyles each child. The overlay is left alone because only Labels
        /// are changed.
        /// </summary>
        private static void UpdateGeneralAspect(object bindable, object oldValue, object newValue)
        {
            var self = bindable as CustomViewButton;
            var aspNew = newValue as BaseAspect;
            if (self == null || self.Aspect == null)
                return;

            if (aspNew != null && aspNew.BackgroundColor != null)
                self.BackgroundColor = aspNew.BackgroundColor;

            foreach (View c in self.Children)
                self.UpdateElementAspect(c);
        }

        /// <summary>
        /// Only Labels are affected: their TextColor is set to the aspect's PrimaryColor.
        /// </summary>
        void UpdateElementAspect(View element)
        {
            if (Aspect != null)
            {
                if (Aspect.PrimaryColor != null && element is Label)
                    ((Label)element).TextColor = Aspect.PrimaryColor;
            }
        }

        /// <summary>
        /// Sets the Enabled flag, which the command handling also writes, to IsEnabled whenever
        /// IsEnabled changes; whichever is written last wins.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(IsEnabled))
                Enabled = IsEnabled;
        }
        #endregion

    }
}
