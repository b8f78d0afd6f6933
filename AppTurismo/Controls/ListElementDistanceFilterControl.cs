/*
 * A panel that edits the Range of a ListElementDistanceFilter with a slider from 1 to 30 and shows
 * the value in kilometres. Setting DistanceFilter moves the slider to the filter's Range and puts
 * its Location in the title; every slider move writes the new value straight back into that same
 * filter object. The apply button only runs ApplyFilterCommand with a null parameter, so the
 * command has to read the range from the shared filter.
 */
using AppTurismo.Model.Elements;
using Prism.Commands;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace AppTurismo.Controls
{
    public class ListElementDistanceFilterControl : StackLayout
    {
        public static readonly BindableProperty DistanceFilterProperty = BindableProperty.Create(nameof(DistanceFilter), typeof(ListElementDistanceFilter), typeof(ListElementDistanceFilterControl), null, defaultBindingMode: BindingMode.Default, propertyChanged: (bindable, oldValue, newValue) =>
        {
            if (bindable is ListElementDistanceFilterControl control)
                control.SetElement(newValue as ListElementDistanceFilter);
        });

        public ListElementDistanceFilter DistanceFilter
        {
            get { return (ListElementDistanceFilter)GetValue(DistanceFilterProperty); }
            set { SetValue(DistanceFilterProperty, value); }
        }

        public static readonly BindableProperty ApplyFilterCommandProperty = BindableProperty.Create(nameof(ApplyFilterCommand), typeof(ICommand), typeof(ListElementDistanceFilterControl));

        public ICommand ApplyFilterCommand
        {
            get { return (ICommand)GetValue(ApplyFilterCommandProperty); }
            set { SetValue(ApplyFilterCommandProperty, value); }
        }

        private Label _labelTitle;
        private Slider _sliderValue;
        private Label _labelValue;

        public double MinValue { get; set; }
        public double MaxValue { get; set; }

        public ListElementDistanceFilterControl()
        {
            StackLayout sl = new StackLayout() { BackgroundColor = Color.FromHex("#F2F2F2"), HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(8) };
            sl.Children.Add(_labelTitle = new Label() { Style = (Style)Application.Current.Resources["titleLabelStyle"], HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, HorizontalTextAlignment = TextAlignment.Center, Text = "DISTANZA" });
            Children.Add(sl);

            // The slider keeps values within 1 to 30: a filter Range of 50 moves it to 30, and the
            // resulting ValueChanged writes 30 back into the filter. The handler is attached after
            // the bounds are set, so the label stays empty until the first change.
            _sliderValue = new Slider() { Maximum = 30, Minimum = 1 };
            _sliderValue.ValueChanged += _sliderValue_ValueChanged;

            _labelValue = new Label() { TextColor = Color.Black, HorizontalOptions = LayoutOptions.CenterAndExpand };

            Children.Add(new BoxView() { HeightRequest = 16 });
            Children.Add(_sliderValue);
            Children.Add(_labelValue);

            Button button = new Button
            {
                Text = AppTurismo.Resources.Localization.FiltersApplyButton,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(4, 4, 4, 24)
            };
            button.Command = new DelegateCommand(ApplyFilter);
            Children.Add(button);
        }

        private void ApplyFilter()
        {
            ApplyFilterCommand?.Execute(null);
        }

        private void _sliderValue_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Two decimals: a value of 12.5 shows as "12.50 Km".
            _labelValue.Text = e.NewValue.ToString("f2") + " Km";
            DistanceFilter.Range = e.NewValue;
        }

        /// <summary>
        /// A null filter is ignored and the panel keeps showing the previous one.
        /// </summary>
        private void SetElement(ListElementDistanceFilter listElementDistanceFilter)
        {
            if (listElementDistanceFilter == null)
                return;

            // Runs on the UI thread, later than the property change itself, so the title and
            // slider are updated even when DistanceFilter is set from another thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                _labelTitle.Text = "DISTANZA DA " + listElementDistanceFilter.Location.ToUpper();
                _sliderValue.Value = listElementDistanceFilter.Range;
            });
        }
    }
}
