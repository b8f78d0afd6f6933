/*
 * Lays out a two-column grid of tappable tiles, one for each BaseElement in ItemsSource, each
 * showing the element's icon above its title. Assigning ItemsSource rebuilds all rows and tiles. A
 * tile's command forwards the element's Id to ItemSelectedCommand, and a tap on the grid itself
 * runs CloseCommand. Each tile is kept square by copying its measured width into its requested
 * height.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using AppTurismo.Model;
using AppTurismo.Model.Elements;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace AppTurismo.Controls
{
    public class DetailMenuButtonsGrid : Grid
    {
        #region PROPIEDADES

        /// <summary>
        /// The new value is cast to IEnumerable&lt;BaseElement&gt;; any other sequence type becomes
        /// null, which only clears the grid.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            "ItemsSource", typeof(IEnumerable), typeof(DetailMenuButtonsGrid), null, BindingMode.Default,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var me = bindable as DetailMenuButtonsGrid;
                if (me != null)
                    me.SetElements(newValue as IEnumerable<BaseElement>);
            });
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly BindableProperty ItemSelectedCommandProperty = BindableProperty.Create("ItemSelectedCommand", typeof(ICommand), typeof(DetailMenuButtonsGrid), null, BindingMode.OneWay);
        public ICommand ItemSelectedCommand
        {
            get
            {
                return (ICommand)GetValue(ItemSelectedCommandProperty);
            }
            set
            {
                SetValue(ItemSelectedCommandProperty, value);
            }
        }

        public static readonly BindableProperty CloseCommandProperty = BindableProperty.Create("CloseCommand", typeof(ICommand), typeof(DetailMenuButtonsGrid), null, BindingMode.OneWay);
        public ICommand CloseCommand
        {
            get
            {
                return (ICommand)GetValue(CloseCommandProperty);
            }
            set
            {
                SetValue(CloseCommandProperty, value);
            }
        }
        #endregion

        #region CAMPOS
        /// <summary>
        /// A fixed column count, read by the constructor and by SetElements for placement.
        /// </summary>
        private int Columns = 2;
        #endregion


        #region CONSTRUCTORES
        public DetailMenuButtonsGrid():base()
        {
            // Pongo las columnas
            for (int i = 0; i < Columns; i++)
                ColumnDefinitions.Add(new ColumnDefinition() { Width=GridLength.Star });


            // Taps on the grid run CloseCommand with a null parameter when CanExecute allows it.
            var backTapped = new TapGestureRecognizer();
            backTapped.Command = new Command(() =>
                {
                    if (CloseCommand!=null && CloseCommand.CanExecute(null))
                        CloseCommand.Execute(null);
                });
            this.GestureRecognizers.Add(backTapped);

        }

        #endregion

        /// <summary>
        /// Children and rows are cleared first, so a null source leaves an empty grid. Items fill
        /// row by row: item n goes to column n % 2 and row n / 2. For example, the fourth item (n =
        /// 3) lands at column 1, row 1, and a new Auto row is added on every even n.
        /// </summary>
        private void SetElements(IEnumerable<BaseElement> items)
        {
            Children.Clear();
            RowDefinitions.Clear();
            if (items == null)
                return;

            int n = 0;
            foreach (var i in items)
            {
                // Genero nueva fila
                if (n % Columns == 0)
                    RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                var image = new CachedImage
                {
                    Source = i.Icon,
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };

                var label = new Label
                {
                    Text = i.Title,
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Start
                };

                // Each tile has one 140-unit column and rows that split its height 3:2 between
                // icon and label. i.Aspect must be non-null for the background colour. The tile
                // command passes the Id as an ElementId, or null if the Id is another type.
                var button = new CustomViewButton
                {
                    Columns = "140",
                    Rows = "3*, 2*",
                    Margin = new Thickness(10),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    BackgroundColor = i.Aspect.BackgroundColor,
                    Command = new Command((par) => ItemSelectedCommand?.Execute(par as ElementId)),
                    CommandParameter = i.Id
                };
                button.Children.Add(image, 0, 0);
                button.Children.Add(label, 0, 1);
                // Width is only known after layout, so the handler reacts to it to set the height.
                button.PropertyChanged += Button_PropertyChanged;

                Children.Add(button, n % Columns, n / Columns);

                n++;
            }
        }

        /// <summary>
        /// Whenever a tile's Width changes, its HeightRequest is set to that width; for example,
        /// 160 wide gives 160 tall.
        /// </summary>
        private void Button_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Width")
            {
                var w = sender as View;
                if (sender != null)
                    w.HeightRequest = w.Width;
                    
            }
        }
    }
}
