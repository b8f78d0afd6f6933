/*
 * Shows a horizontally scrolling row of tappable cards, one for each element given through
 * ItemsSource, and keeps one of them highlighted to match SelectedElement. Setting ItemsSource
 * rebuilds every card and fills a map from each element to its card. Setting SelectedElement uses
 * that map to flip each card's Selected flag and to scroll the chosen card to the centre. A tap on
 * a card does not change the selection here; it passes the element's Id to ItemSelectedCommand,
 * which can then set SelectedElement through its binding.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using AppTurismo.Model.Elements;
using AppTurismo.Model;
using System.Windows.Input;

namespace AppTurismo.Controls
{
    /// <summary>
    /// Every card is rebuilt on each ItemsSource change, so there is no incremental update when
    /// single items change.
    /// </summary>
    public class MapElementButtonsList : ScrollView
    {

        /// <summary>
        /// Stays null until the first non-null ItemsSource arrives; until then a selection is only
        /// stored and is applied after the cards exist.
        /// </summary>
        Dictionary<BaseElement, AbsoluteViewButton> buttonsByElement = null;

        public MapElementButtonsList()
        {
            // Cards are laid out side by side, so scrolling is horizontal only.
            Orientation = ScrollOrientation.Horizontal;
        }

        public BaseElement SelectedElement { get; set; }

        /// <summary>
        /// When the bound value changes, the new element is passed to SetSelectedElement so the
        /// card highlight and the scroll position follow the binding.
        /// </summary>
        public static readonly BindableProperty SelectedElementProperty =
            BindableProperty.Create(nameof(SelectedElement), typeof(BaseElement), typeof(MapElementButtonsList), defaultValue: null, defaultBindingMode: BindingMode.Default, propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var control = bindable as MapElementButtonsList;
                    if (control != null)
                    {
                        control.SetSelectedElement(newValue as BaseElement);
                    }
                });

        /// <summary>
        /// Marks the matching card as selected and every other card as unselected, then scrolls the
        /// matching card to the centre with animation. A null element clears every highlight and
        /// does not scroll.
        /// </summary>
        async void SetSelectedElement(BaseElement element)
        {
            SelectedElement = element;
            if (buttonsByElement != null)
            {
                foreach (var e in buttonsByElement.Keys)
                {
                    // Cards are matched by the dictionary's key equality, so the element must be
                    // the same key used when the cards were built.
                    buttonsByElement[e].Selected = (element == e);
                }

                if (element != null && buttonsByElement.ContainsKey(element))
                {
                    await ScrollToAsync(buttonsByElement[element], ScrollToPosition.Center, true);
                }
            }
        }

        /// <summary>
        /// Runs with the tapped element's Id as its parameter; it is skipped when no command is
        /// set.
        /// </summary>
        public static readonly BindableProperty ItemSelectedCommandProperty =
            BindableProperty.Create(nameof(ItemSelectedCommand), typeof(ICommand), typeof(MapElementButtonsList));
        public ICommand ItemSelectedCommand
        {
            get { return (ICommand)GetValue(ItemSelectedCommandProperty); }
            set { SetValue(ItemSelectedCommandProperty, value); }
        }

        /// <summary>
        /// Builds a new StackLayout of cards and puts it in place of the current content, so
        /// earlier cards and their map entries are dropped.
        /// </summary>
        private void SetElements(IEnumerable<BaseElement> enumerable)
        {
            // A null ItemsSource, or one that is not an IEnumerable<BaseElement>, leaves the
            // existing cards on screen.
            if (enumerable == null) return;

            buttonsByElement = new Dictionary<BaseElement, AbsoluteViewButton>();
            var list = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 24
            };

            foreach (var element in enumerable)
            {
                // Cards have a fixed width of 260, so the row's total width grows with the number
                // of elements.
                var card = new AbsoluteViewButton
                {
                    BackgroundColor = (Color)element.Aspect.BackgroundColor,
                    Padding = 0,
                    WidthRequest = 260,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                var picture = new FFImageLoading.Forms.CachedImage
                {
                    Source = element.Icon,
                    BackgroundColor = Color.White,
                    Aspect = Aspect.AspectFill,
                    DownsampleWidth = 120,
                    DownsampleUseDipUnits = true
                };
                // With proportional flags, x = 1 and width 0.33 place the picture in the
                // right-hand third of the card at full height.
                card.AddContent(picture, new Rectangle(1, 0, 0.33, 1), AbsoluteLayoutFlags.All);

                var textView = new LineHeightLabel
                {
                    Text = element.Title,
                    TextColor = (Color) element.Aspect.PrimaryColor,
                    Style = (Style)Application.Current.Resources["regularLabelStyle"],
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    FontSize = 24,
                    LineHeight = 0.8,
                    Margin = 0,
                };

                var subtextView = new LineHeightLabel
                {
                    Text = element.Subtitle,
                    TextColor = (Color)element.Aspect.SecondaryColor,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    Style = (Style)Application.Current.Resources["lightLabelStyle"],
                    FontSize = 14,
                    LineHeight = 0.8,
                    Margin = 0,
                };

                var iconStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    Margin = new Thickness(8, 4, 0, 0),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                };
                // Adds an icon only for each feature the element has, so the icon row can hold
                // zero to three images.
                if (element.HasAr)
                {
                    iconStack.Children.Add(new Image
                    {
                        Source = "icon_territorio_ar.png",
                        Aspect = Aspect.AspectFit,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.End,
                    });
                }
                if (element.HasVr)
                {
                    iconStack.Children.Add(new Image
                    {
                        Source = "icon_territorio_vr.png",
                        Aspect = Aspect.AspectFit,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.End,
                    });
                }
                if (element.HasBeacon)
                {
                    iconStack.Children.Add(new Image
                    {
                        Source = "icon_territorio_beacon.png",
                        Aspect = Aspect.AspectFit,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.End,
                    });
                }

                // Fills the top 20% of the left two thirds of the card.
                card.AddContent(iconStack, new Rectangle(0, 0, 0.66, 0.2), AbsoluteLayoutFlags.All);

                // The subtitle sits above the title, and both are pushed to the bottom of the left
                // two-thirds area.
                var textStack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0,
                    Children =
                    {
                        subtextView,
                        textView
                    },
                            VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(16, 16, 0, 16),
                };

                card.AddContent(textStack, new Rectangle(0, 1, 0.66, 1), AbsoluteLayoutFlags.All);

                // Its binding context is the card, so the binding on the next line follows that
                // card's Selected flag.
                var divider = new BoxView
                {
                    BindingContext = card,
                    HeightRequest = 1,
                    Color = (Color) element.Aspect.HighlightColor,
                    Margin = new Thickness(8)
                };
                divider.SetBinding(IsVisibleProperty, "Selected");
                // Height is left out of the proportional flags, so -1 means auto size and the
                // 1-unit BoxView sits at the bottom of the left two thirds.
                card.AddContent(divider, new Rectangle(0, 1, 0.66, -1), AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.WidthProportional);

                card.Command = new Command<ElementId>(ButtonClicked);
                card.CommandParameter = element.Id;

                // Dictionary.Add throws if an element turns up twice in the source, so the items
                // must be distinct keys.
                buttonsByElement.Add(element, card);
                list.Children.Add(card);
            }

            Content = list;
            // Applies a selection that arrived before the cards were built, or keeps the current
            // one across a rebuild.
            if (SelectedElement != null)
            {
                SetSelectedElement(SelectedElement);
            }
        }

        private void ButtonClicked(ElementId element)
        {
            ItemSelectedCommand?.Execute(element);
        }

        /// <summary>
        /// The value is declared as a non-generic IEnumerable, but only sequences of BaseElement
        /// are turned into cards.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(System.Collections.IEnumerable), typeof(MapElementButtonsList), defaultBindingMode: BindingMode.Default, propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = bindable as MapElementButtonsList;
                if (control != null)
                {
                    control.SetElements(newValue as IEnumerable<BaseElement>);
                }
            });
        public System.Collections.IEnumerable ItemsSource
        {
            get { return (System.Collections.IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
    }
}
