/*
 * Builds a two-column grid of tile buttons from a list of elements, one tile per element. Each
 * tile shows an image, the title, an optional subtitle and a two-digit index. Setting ItemsSource
 * rebuilds every tile, and tapping a tile runs ItemSelectedCommand with the element's id. A
 * PropertyChanged handler keeps each tile's height tied to its width through aspectRatio.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using AppTurismo.Model;
using AppTurismo.Model.Elements;
using AppTurismo.Utility;
using Xamarin.Forms;

namespace AppTurismo.Controls
{
	class HomePageButtonsGrid : Grid
	{
		public static readonly BindableProperty ItemsSourceProperty =
			BindableProperty.Create("ItemsSource", typeof(IEnumerable),
									typeof(HomePageButtonsGrid), null, BindingMode.OneWay,
									propertyChanged: OnItemsSourceChanged);

		public static readonly BindableProperty ItemSelectedCommandProperty =
			BindableProperty.Create("ItemSelectedCommand", typeof(ICommand),
									typeof(HomePageButtonsGrid));

		public static readonly BindableProperty HasShadowProperty =
			BindableProperty.Create("HasShadow", typeof(Boolean), typeof(HomePageButtonsGrid), false);

		/// <summary>
		/// Columns drives both the column definitions created in the constructor and the row and
		/// column arithmetic in SetElements.
		/// </summary>
		int Columns = 2;
		/// <summary>
		/// Width-to-height ratio of each tile. It also scales the shadow's horizontal margin.
		/// </summary>
		double aspectRatio = 1.116;

		public HomePageButtonsGrid()
		{
			RowSpacing = ColumnSpacing = 8;
			for (var i = 0; i < Columns; i++)
			{
				ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			}
		}

		public IEnumerable ItemsSource
		{
			get => (IEnumerable)GetValue(ItemsSourceProperty);
			set => SetValue(ItemsSourceProperty, value);
		}

		public ICommand ItemSelectedCommand
		{
			get => (ICommand)GetValue(ItemSelectedCommandProperty);
			set => SetValue(ItemSelectedCommandProperty, value);
		}

		public Boolean HasShadow
		{
			get => (Boolean)GetValue(HasShadowProperty);
			set => SetValue(HasShadowProperty, value);
		}

		private static void OnItemsSourceChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
            if (bindable is HomePageButtonsGrid control)
            {
                // The as-cast gives null for a source that is not an IEnumerable<BaseElement>, and
                // SetElements then just empties the grid.
                control.SetElements(newvalue as IEnumerable<BaseElement>);
            }
		}

		private void SetElements(IEnumerable<BaseElement> items)
		{
			// Clearing first means each new source replaces the old tiles rather than appending to
			// them.
			Children.Clear();
			RowDefinitions.Clear();

			if (items != null)
			{
				var itemIndex = 0;
				foreach (var dataItem in items)
				{
					//new row needed?
					if (itemIndex % Columns == 0)
					{
						RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
					}

					var label = new LineHeightLabel
					{
						BackgroundColor = Color.Transparent,
						Text = dataItem.Title,
						TextColor = Color.Black,
						HorizontalOptions = LayoutOptions.Start,
						VerticalOptions = LayoutOptions.End,
						HorizontalTextAlignment = TextAlignment.Start,
						VerticalTextAlignment = TextAlignment.End,
						FontSize = 28 * AppTurismo.Utility.ScreenSize.UniformSizeMultiplier,
						FontFamily = Device.OnPlatform<String>("OpenSans-Regular", "Fonts/OpenSans-Regular.ttf#OpenSans-Regular", ""),
						LineHeight = 0.8
					};

					// When there is a subtitle, the formatted text places it on its own line at
					// half size above the title and takes the place of the plain Text.
					if (!String.IsNullOrEmpty(dataItem.Subtitle))
					{
						label.FormattedText = new FormattedString
						{
							Spans =
							{
								new Span
								{
									Text = dataItem.Subtitle + "\n",
									FontSize = label.FontSize/2,
									ForegroundColor = Color.FromHex("#CBCBCB"),
									FontFamily = label.FontFamily
								},
								new Span
								{
									Text = dataItem.Title,
									FontSize = label.FontSize,
									ForegroundColor = Color.Black,
									FontFamily = label.FontFamily
								}
							}
						};
					}

					var subLabel = new Label
					{
						BackgroundColor = Color.Transparent,
						Text = (itemIndex + 1).ToString("00"),
						TextColor = Color.FromHex("#CBCBCB"),
						FontFamily = label.FontFamily,
						FontSize = label.FontSize / 1.75,
						HorizontalTextAlignment = TextAlignment.Start,
						VerticalTextAlignment = TextAlignment.Start
					};



					var image = new FFImageLoading.Forms.CachedImage
					{
						Source = dataItem.Icon,
						Aspect = Aspect.AspectFill,
						VerticalOptions = LayoutOptions.FillAndExpand,
						HorizontalOptions = LayoutOptions.FillAndExpand,
					};

					var absLayout = new AbsoluteLayout
					{
						VerticalOptions = LayoutOptions.FillAndExpand,
						HorizontalOptions = LayoutOptions.FillAndExpand
					};

					if (HasShadow)
					{
						// The negative margin lets the shadow image extend past the tile. With
						// aspectRatio 1.116 it extends about 6.7 horizontally against 6
						// vertically.
						var margin = -6.0;

						absLayout.Children.Add(new Image
						{
							Source = "home_button_shadow.png",
							Aspect = Aspect.Fill,
							Margin = new Thickness(margin * aspectRatio, margin)
						}, new Rectangle(0.0, 0.0, 1.0, 1.0), AbsoluteLayoutFlags.All);
					}

					// Children are added in drawing order: shadow, then image, then the two labels
					// on top.
					absLayout.Children.Add(image, new Rectangle(0.0, 0.0, 1.0, 1.0), AbsoluteLayoutFlags.All);

					// Both label boxes are proportional and centered. The title box covers 75% x
					// 68.5% with bottom-aligned text, and the index box covers 75% x 75.5% with
					// top-aligned text, so the two texts sit near opposite edges.
					absLayout.Children.Add(label, new Rectangle(0.5, 0.5, 0.75, 0.685), AbsoluteLayoutFlags.All);
					absLayout.Children.Add(subLabel, new Rectangle(0.5, 0.5, 0.75, 0.755), AbsoluteLayoutFlags.All);

					var gridButton = new GenericViewButton
					{
						VerticalOptions = LayoutOptions.FillAndExpand,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Command = new Command(par => ItemSelectedCommand?.Execute(par as ElementId)),
						CommandParameter = dataItem.Id
					};

					// This must follow the initializer, because assigning Command has already set
					// Enabled from CanExecute, which is true for a Command built without a
					// predicate. Disabled elements still get a tile.
					if (!dataItem.Enabled)
					{
						gridButton.Enabled = false;
					}

					gridButton.Children.Add(absLayout);

					Children.Add(gridButton, itemIndex % Columns, itemIndex / Columns);

					// The handler is attached to the inner layout, so it is that layout's
					// HeightRequest that gets set.
					absLayout.PropertyChanged += AbsLayout_PropertyChanged;

					itemIndex++;
				}
			}
		}

		void AbsLayout_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Filtering on Width means the HeightRequest change made below does not re-enter this
			// handler's sizing logic.
			if (e.PropertyName != "Width")
            {
                return;
            }

			if (sender is View buttonView && sender != null)
			{
				// A width of 300 gives a height of 300 / 1.116, about 268.8. A non-positive ratio
				// falls back to a square tile.
				if (aspectRatio > 0)
				{
					buttonView.HeightRequest = buttonView.Width / aspectRatio;
				}
				else
				{
					buttonView.HeightRequest = buttonView.Width;
				}
			}
		}
	}
}
