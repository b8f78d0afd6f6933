/*
 * Builds a filter form from a list of ListElementFilter items, throwing the old views away and
 * rebuilding everything each time ItemsSource changes. Every non-empty filter gets a title header,
 * then either a Picker with a clear button for DropDown or one labelled Switch per option for
 * Checkboxes; other display types get only the header. User edits are written straight into the
 * filter objects, found through two dictionaries that map each created view back to its filter or
 * option. The apply button runs ApplyFilterCommand with no parameter, so the command works from
 * those mutated filters.
 */
using AppTurismo.Model.Elements;
using Prism.Commands;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace AppTurismo.Controls
{
    using ListElementFilterOption = ListElementFilter.ListElementFilterOption;

    public class ListElementFiltersList : StackLayout
    {
        /// <summary>
        /// Maps each Picker to its filter and each Switch to its option; both are replaced on every
        /// rebuild, so they only hold views currently on screen.
        /// </summary>
        Dictionary<View, ListElementFilter> filterDict;
        Dictionary<View, ListElementFilterOption> filterOptDict;

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ListElementFiltersList), null, defaultBindingMode: BindingMode.Default, propertyChanged: (bindable, oldValue, newValue) =>
        {
            if (bindable is ListElementFiltersList control)
                control.SetElements(newValue as IEnumerable<ListElementFilter>);
        });

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly BindableProperty ApplyFilterCommandProperty = BindableProperty.Create(nameof(ApplyFilterCommand), typeof(ICommand), typeof(ListElementFiltersList));

        public ICommand ApplyFilterCommand
        {
            get { return (ICommand)GetValue(ApplyFilterCommandProperty); }
            set { SetValue(ApplyFilterCommandProperty, value); }
        }

        private void SetElements(IEnumerable<ListElementFilter> filters)
        {
            // A null source leaves the control empty with no apply button, while a list whose
            // filters are all empty still gets the button.
            Children.Clear();
            filterDict = new Dictionary<View, ListElementFilter>();
            filterOptDict = new Dictionary<View, ListElementFilterOption>();

            if (filters != null)
            {
                foreach (ListElementFilter item in filters)
                {
                    if(!item.IsEmpty())
                    {
                        StackLayout sl = new StackLayout() { BackgroundColor = Color.FromHex("#F2F2F2"), HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(8) };
                        sl.Children.Add(new Label() { Style = (Style)Application.Current.Resources["titleLabelStyle"], HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, HorizontalTextAlignment = TextAlignment.Center, Text = item.Title });
                        Children.Add(sl);
                        switch (item.DisplayType)
                        {
                            case ListElementFilter.FilterDisplayType.DropDown:
                                StackLayout dpsl = new StackLayout() { Orientation = StackOrientation.Horizontal, Margin = new Thickness(24, 4) };
                                Picker p = new Picker
                                {
                                    Title = item.Placeholder,
                                    HorizontalOptions = LayoutOptions.FillAndExpand
                                };

                                // Each option with Selected set moves the picker's selection to
                                // itself, so when several are selected the last one wins; with
                                // none selected the picker shows its placeholder title.
                                foreach (ListElementFilter.ListElementFilterOption opts in item.Options)
                                {
                                    p.Items.Add(opts.DisplayValue);

                                    if (opts.Selected)
                                        p.SelectedIndex = p.Items.Count - 1;
                                }
                                // Attached after the initial selection, so building the picker
                                // does not call SelectIndex on the filter; only later user changes
                                // do.
                                p.SelectedIndexChanged += Picker_SelectedIndexChanged;

                                dpsl.Children.Add(p);

                                GenericViewButton btnEmptyFilter = new GenericViewButton() { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, WidthRequest = 24, HeightRequest = 24 };
                                btnEmptyFilter.Children.Add(new Image() { Source = "ic_clear_black_24dp.png", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand });
                                // Setting the index to -1 raises SelectedIndexChanged, which
                                // passes -1 to the filter's SelectIndex; nothing is raised if the
                                // picker was already empty.
                                btnEmptyFilter.Command = new Command((picker) =>
                                {
                                    ((Picker)picker).SelectedIndex = -1;
                                });
                                btnEmptyFilter.CommandParameter = p;

                                dpsl.Children.Add(btnEmptyFilter);

                                Children.Add(dpsl);
                                filterDict.Add(p, item);
                                break;
                            // One row per option, each with its own Switch, so an option's
                            // Selected flag is changed independently of the others.
                            case ListElementFilter.FilterDisplayType.Checkboxes:
                                foreach (ListElementFilter.ListElementFilterOption opts in item.Options)
                                {
                                    StackLayout cbsl = new StackLayout() { Orientation = StackOrientation.Horizontal, Margin = new Thickness(24, 4) };
                                    cbsl.Children.Add(new Label() { Text = opts.DisplayValue, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center });
                                    Switch sw = new Switch() { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };
                                    // The initial state is set before Toggled is subscribed, so it
                                    // is not written back to the option.
                                    sw.IsToggled = opts.Selected;
                                    filterOptDict.Add(sw, opts);
                                    sw.Toggled += Sw_Toggled;
                                    cbsl.Children.Add(sw);
                                    Children.Add(cbsl);
                                }
                                break;
                        }
                    }
                }

                Button button = new Button
                {
                    Text = AppTurismo.Resources.Localization.FiltersApplyButton,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(4,4,4,24)
                };
                button.Command = new DelegateCommand(ApplyFilter);
                Children.Add(button);
            }
        }

        /// <summary>
        /// Writes the new toggle state directly into the option found through filterOptDict.
        /// </summary>
        private void Sw_Toggled(object sender, ToggledEventArgs e)
        {
            if(sender is Switch s)
                filterOptDict[s].Selected = e.Value;
        }

        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (sender is Picker p)
            {
                // Passes the picker's new index, -1 after a clear, to the filter that owns this
                // picker.
                filterDict[p].SelectIndex(p.SelectedIndex, true);
            }
        }

        private void ApplyFilter()
        {
            ApplyFilterCommand?.Execute(null);
        }
    }
}
