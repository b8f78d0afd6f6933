/*
 * Builds the burger menu as a vertical stack of buttons inside a scroll view. The whole stack is
 * rebuilt each time ItemsSource is set. Each button carries its element's Id as parameter and
 * forwards it to ItemSelectedCommand, which is read at tap time, so the command can be bound
 * before or after the items. Titles take the element's primary color, or white.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using AppTurismo.Model;
using AppTurismo.Model.Elements;
using Xamarin.Forms;

namespace AppTurismo.Controls
{
    /// <summary>
    /// Entries of the burger menu: one tappable row per element, running ItemSelectedCommand with its ElementId
    /// </summary>
    class BurgerMenuButtonsList : ScrollView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(BurgerMenuButtonsList), null, BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            // A value that is not an IEnumerable<BaseElement> arrives here as null, which gives an
            // empty menu.
            if (bindable is BurgerMenuButtonsList control)
                control.SetElements(newValue as IEnumerable<BaseElement>);
        });

        public static readonly BindableProperty ItemSelectedCommandProperty = BindableProperty.Create(nameof(ItemSelectedCommand), typeof(ICommand), typeof(BurgerMenuButtonsList));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public ICommand ItemSelectedCommand
        {
            get { return (ICommand)GetValue(ItemSelectedCommandProperty); }
            set { SetValue(ItemSelectedCommandProperty, value); }
        }

        private void SetElements(IEnumerable<BaseElement> items)
        {
            var list = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };

            // With null items, an empty stack still replaces the old content, so the menu is
            // cleared.
            if (items != null)
            {
                foreach (var item in items)
                {
                    var button = new GenericViewButton
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Command = new Command(par => ItemSelectedCommand?.Execute(par as ElementId)),
                        CommandParameter = item.Id,
                        Enabled = item.Enabled
                    };

                    button.Children.Add(new Label
                    {
                        Text = item.Title,
                        TextColor = item.Aspect?.PrimaryColor != null ? (Color)item.Aspect.PrimaryColor : Color.White,
                        Style = (Style)Application.Current.Resources["burgerTitleLabelStyle"],
                        FontSize = 20,
                        Margin = new Thickness(16, 12)
                    });

                    list.Children.Add(button);
                }
            }

            Content = list;
        }
    }
}
