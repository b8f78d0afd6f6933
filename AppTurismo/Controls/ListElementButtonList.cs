/*
 * Shows a list of BaseElement items as tappable rows, each with a title, subtitle, eyelet and
 * thumbnail. When ItemsSource is set, every element is wrapped together with the current
 * ItemSelectedCommand into a CommandableElement, and the list of wrappers becomes the base list's
 * items. Each row is a CustomCell whose views bind to that wrapper, so a tap runs the command with
 * the element's Id, and colours and row height come from the element's own Aspect. A row keeps the
 * command that was current when ItemsSource was set, so ItemSelectedCommand has to be assigned
 * first.
 */
using AppTurismo.Converters;
using AppTurismo.CustomRenderers;
using AppTurismo.Managers;
using AppTurismo.Model.AspectDefinitions;
using AppTurismo.Model.Elements;
using FFImageLoading.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace AppTurismo.Controls
{
    public class ListElementButtonList : CustomListView
    {
        /// <summary>
        /// The elements arrive through this class's own ItemsSource, not the base one; only the
        /// wrapped copy is written to base.ItemsSource. A value that is null or not an
        /// IEnumerable&lt;BaseElement&gt; turns into null here, which SetElements ignores, so the
        /// previous rows stay on screen.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ListElementButtonList), null, defaultBindingMode: BindingMode.Default, propertyChanged: (bindable, oldValue, newValue) =>
        {
            if (bindable is ListElementButtonList control)
                control.SetElements(newValue as IEnumerable<BaseElement>);
        });

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Only read inside SetElements, when the rows are built; changing it later does not reach
        /// rows that already exist.
        /// </summary>
        public static readonly BindableProperty ItemSelectedCommandProperty = BindableProperty.Create(nameof(ItemSelectedCommand), typeof(ICommand), typeof(ListElementButtonList));

        public ICommand ItemSelectedCommand
        {
            get { return (ICommand)GetValue(ItemSelectedCommandProperty); }
            set { SetValue(ItemSelectedCommandProperty, value); }
        }

        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(BaseAspect), typeof(ListElementButtonList), null, propertyChanged: UpdateAspect);

        public BaseAspect Aspect
        {
            get { return (BaseAspect)GetValue(AspectProperty); }
            set { SetValue(AspectProperty, value); }
        }

        /// <summary>
        /// HasUnevenRows lets each row take the height that CustomCell binds from its element's
        /// Aspect.ListElementHeight instead of a fixed row height.
        /// </summary>
        public ListElementButtonList()
        {
            ItemTemplate = new DataTemplate(typeof(CustomCell));
            HasUnevenRows = true;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            SeparatorVisibility = SeparatorVisibility.None;
        }

        private void SetElements(IEnumerable<BaseElement> items)
        {
            if(items == null)
                return;

            // ToList copies the source, so later additions or removals in the bound collection do
            // not show up until ItemsSource is set again.
            base.ItemsSource = items.ToList().ConvertAll(item => new CommandableElement(ItemSelectedCommand, item));
        }

        private static void UpdateAspect(object bindable, object oldValue, object newValue)
        {
        }

        /// <summary>
        /// Pairs the command with one element so that a single cell binding context can reach both
        /// the command and the element's properties.
        /// </summary>
        public class CommandableElement
        {
            public ICommand Command { get; set; }
            public BaseElement Element { get; set; }

            public CommandableElement(ICommand command, BaseElement element)
            {
                Command = command;
                Element = element;
            }
        }

        /// <summary>
        /// Builds one row: a button filling the cell, with a column of labels on the left and the
        /// thumbnail on the right.
        /// </summary>
        public class CustomCell : ViewCell
        {
            /// <summary>
            /// Kept as a field because its Source is set in OnBindingContextChanged rather than
            /// through a binding.
            /// </summary>
            CachedImage thumbnail;

            public CustomCell()
            {
                // The same 120 is used for WidthRequest and DownsampleWidth in device-independent
                // units, so the image is decoded at the width it is shown.
                var thumbnailWidth = 120;
                var buttonHeight = 80;

                // The 80 height only applies until the HeightRequest binding below gets a value
                // from the element's Aspect.
                AbsoluteViewButton button = new AbsoluteViewButton
                {
                    Margin = new Thickness(0, 2),
                    Padding = 0,
                    HeightRequest = buttonHeight
                };

                button.SetBinding(AbsoluteViewButton.CommandProperty, nameof(CommandableElement.Command));
                // The command receives the element's Id, not the element or the wrapper.
                button.SetBinding(AbsoluteViewButton.CommandParameterProperty, nameof(CommandableElement.Element) + "." + nameof(BaseElement.Id));
                button.SetBinding(VisualElement.HeightRequestProperty, nameof(CommandableElement.Element) + "." + nameof(BaseElement.Aspect) + "." + nameof(BaseAspect.ListElementHeight));
                button.SetBinding(NControlTappable.BackgroundColorProperty, nameof(CommandableElement.Element) + "." + nameof(BaseElement.Aspect) + "." + nameof(BaseAspect.BackgroundColor));

                thumbnail = new CachedImage
                {
                    BackgroundColor = Color.White,
                    Margin = 0,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = thumbnailWidth,
                    Aspect = Xamarin.Forms.Aspect.AspectFill,
                    DownsampleWidth = thumbnailWidth,
                    DownsampleUseDipUnits = true
                };
                // The configured default thumbnail is read once per cell, at construction, and
                // shown when the icon fails to load; a blank setting leaves no error placeholder.
                if (!string.IsNullOrWhiteSpace(AppManager.Instance.CurrentConfiguration.defaultThumbnail))
                {
                    thumbnail.ErrorPlaceholder = AppManager.Instance.CurrentConfiguration.defaultThumbnail;
                }
                // Replaces the white background set above with the element's HighlightColor once a
                // binding context is present.
                thumbnail.SetBinding(VisualElement.BackgroundColorProperty, nameof(CommandableElement.Element) + "." + nameof(BaseElement.Aspect) + "." + nameof(BaseAspect.HighlightColor));

                // Title is anchored to the end and the subtitle to the start of the vertical
                // stack, so the two sit together around its middle with the eyelet at the bottom
                // right.
                Label titleLabel = new ExtendedLabel
                {
                    Style = (Style)Application.Current.Resources["regularLabelStyle"],
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    AutoResize = true,
                    AutoResizeLines = 3,
                    FontSize = 16
                };

                Label subtitleLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["lightLabelStyle"],
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    FontSize = 14
                };

                Label eyeletLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["lightLabelStyle"],
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    FontSize = 12
                };

                titleLabel.SetBinding(Label.TextProperty, nameof(CommandableElement.Element) + "." + nameof(BaseElement.Title));
                titleLabel.SetBinding(Label.TextColorProperty, nameof(CommandableElement.Element) + "." + nameof(BaseElement.Aspect) + "." + nameof(BaseAspect.PrimaryColor));

                subtitleLabel.SetBinding(Label.TextProperty, nameof(CommandableElement.Element) + "." + nameof(BaseElement.Subtitle));
                subtitleLabel.SetBinding(Label.TextColorProperty, nameof(CommandableElement.Element) + "." + nameof(BaseElement.Aspect) + "." + nameof(BaseAspect.SecondaryColor));

                eyeletLabel.SetBinding(Label.TextProperty, nameof(CommandableElement.Element) + "." + nameof(BaseElement.Eyelet));
                // Visibility follows Eyelet through the app-level converter resource
                // cnvNotNullConverter; this throws at construction if that resource is missing.
                eyeletLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CommandableElement.Element) + "." + nameof(BaseElement.Eyelet), converter: (IValueConverter)Application.Current.Resources["cnvNotNullConverter"]);
                eyeletLabel.SetBinding(Label.TextColorProperty, nameof(CommandableElement.Element) + "." + nameof(BaseElement.Aspect) + "." + nameof(BaseAspect.HighlightColor));

                StackLayout labelsStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0,
                    Padding = 16,
                    Children =
                    {
                        titleLabel,
                        subtitleLabel,
                        eyeletLabel
                    },
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                // Labels come first, so the thumbnail is drawn on the right side of the row.
                StackLayout contentStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        labelsStackLayout,
                        thumbnail
                    }
                };

                button.AddContent(contentStackLayout);

                View = button;
            }

            /// <summary>
            /// Clears the old icon first so a reused cell does not show the previous row's image.
            /// If the new context is not a CommandableElement the method returns with a blank
            /// thumbnail and the base handler is not called; otherwise the element's Icon becomes
            /// the image source.
            /// </summary>
            protected override void OnBindingContextChanged()
            {
                if (thumbnail != null)
                {
                    thumbnail.Source = null;
                }

                if (!(BindingContext is CommandableElement element))
                    return;

                if(thumbnail != null)
                    thumbnail.Source = element.Element.Icon;

                base.OnBindingContextChanged();
            }
        }
    }
}
