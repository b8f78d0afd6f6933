/*
 * Lays out info items as a two-column table of title and value, with the value column twice as
 * wide as the title column. Website, email and phone values become tappable links that open a URI
 * built from their text. Title colors follow ParentElement's highlight color. The colors are
 * reapplied when either the items or the parent change, so those two properties can be set in
 * either order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AppTurismo.Model.Elements;
using Xamarin.Forms;

namespace AppTurismo.Controls
{
	public class InfoTabControl : Grid
	{
		public static readonly BindableProperty ItemsSourceProperty =
			BindableProperty.Create("ItemsSource", typeof(IEnumerable),
									typeof(InfoTabControl), null, propertyChanged: (bindable, oldValue, newValue) =>
			{
                if (bindable is InfoTabControl control)
                {
                    // A null or mismatched source becomes null, which SetElements ignores, so the
                    // previous rows stay in place.
                    control.SetElements(newValue as IEnumerable<ElementInfoItem>);
                }
			});

		public IEnumerable ItemsSource
		{
			get => (IEnumerable)GetValue(ItemsSourceProperty);
			set => SetValue(ItemsSourceProperty, value);
		}

		/// <summary>
		/// FontSize and FontFamily are plain properties read only while rows are built. They must
		/// be set before ItemsSource, because changing them later does not restyle existing labels.
		/// </summary>
		public double FontSize { get; set; } = 14;

		public static readonly BindableProperty ParentElementProperty =
			BindableProperty.Create("ParentElement", typeof(BaseElement), typeof(InfoTabControl), null,
									BindingMode.OneWay, null, ParentElementChanged);

		public BaseElement ParentElement
		{
			get => (BaseElement)GetValue(ParentElementProperty);
			set => SetValue(ParentElementProperty, value);
		}

		public String FontFamily { get; set; }

		private static void ParentElementChanged(BindableObject bindable, object oldValue, object newValue)
		{
            if (bindable is InfoTabControl control)
            {
                control.SetColorsFromParent(newValue as BaseElement);
            }
		}

		/// <summary>
		/// Holds the title labels from the latest build so that a later ParentElement change can
		/// recolor them. It is null until the first build.
		/// </summary>
		List<Label> titles;

		private void SetColorsFromParent(BaseElement parentElement)
		{
			// If any of these is missing, the titles keep their current color, which is black
			// right after a build.
			if (titles != null && parentElement != null && parentElement.Aspect != null)
			{
				foreach (var title in titles)
				{
					title.TextColor = (Color)parentElement.Aspect.HighlightColor;
				}
			}
		}

		Color linkColor = Color.FromHex("#23BACF");
		private void SetElements(IEnumerable<ElementInfoItem> items)
		{
			if (items == null)
			{
				return;
			}

			Children.Clear();
			ColumnDefinitions.Clear();
			RowDefinitions.Clear();

			titles = new List<Label>();

			ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

			var counter = 0;
			foreach (var dataItem in items)
			{
				RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				var firstLabel = new Label
				{
					Text = dataItem.Title,
					TextColor = Color.Black,
					FontFamily = FontFamily,
					FontSize = FontSize,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Start,
					HorizontalTextAlignment = TextAlignment.Start
				};

				titles.Add(firstLabel);

				var secondLabel = new Label
				{
					Text = dataItem.Text,
					TextColor = Color.Black,
					FontFamily = FontFamily,
					FontSize = FontSize,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Start,
					HorizontalTextAlignment = TextAlignment.Start
				};

				// Only non-Text types with non-empty text become links. An empty value of a link
				// type stays a plain black label.
				if (dataItem.Type != ElementInfoItem.ElementInfoItemType.Text && !string.IsNullOrEmpty(dataItem.Text))
				{
					secondLabel.TextColor = linkColor;
					var tapGesture = new TapGestureRecognizer();

					var url = secondLabel.Text;
					switch (dataItem.Type)
					{
						case ElementInfoItem.ElementInfoItemType.Website:
							if (!url.Contains(":"))
							{
								url = "http://" + url;
							}
							break;

						case ElementInfoItem.ElementInfoItemType.Email:
							url = "mailto:" + secondLabel.Text;
							break;

						case ElementInfoItem.ElementInfoItemType.Phone:
							url = "tel:" + secondLabel.Text;
							break;
					}

					// The Uri constructor throws on malformed strings. The catch swallows that and
					// any exception thrown by OpenUri, so a bad link simply does nothing when
					// tapped.
					tapGesture.Command = new Command<String>(sUrl =>
					{
						try
						{
							Device.OpenUri(new Uri(sUrl));
						}
						catch
						{
							// ignored
						}
					});
					tapGesture.CommandParameter = url;
					secondLabel.GestureRecognizers.Add(tapGesture);
				}

				Children.Add(firstLabel, 0, counter);
				Children.Add(secondLabel, 1, counter);

				counter++;
			}
			// Applies the parent's colors to the new titles, which covers the case where
			// ParentElement was set before ItemsSource.
			SetColorsFromParent(ParentElement);
		}
	}
}
