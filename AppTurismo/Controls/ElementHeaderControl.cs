/*
 * Shows a centered header for a BaseElement and hides itself when the element has neither a title
 * nor a subtitle. Setting Element runs ElementChanged, which fills the single label. When the
 * current app configuration has a header aspect, ElementChanged also applies that aspect's colors
 * and builds subtitle-then-title formatted text. Without a header aspect, the label shows only the
 * plain title on the background set so far, which is white from the constructor.
 */
using System;
using AppTurismo.Managers;
using AppTurismo.Model.Elements;
using Xamarin.Forms;

namespace AppTurismo.Controls
{
	class ElementHeaderControl : Grid
	{
		public static readonly BindableProperty ElementProperty =
			BindableProperty.Create("Element", typeof(BaseElement),
									typeof(ElementHeaderControl), null, BindingMode.OneWay, null,
									ElementChanged);

		Label titleLabel;

		public ElementHeaderControl()
		{
			BackgroundColor = Color.White;

			ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			titleLabel = new ExtendedLabel
			{
				Style = (Style)Application.Current.Resources["regularLabelStyle"],
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
				Margin = new Thickness(8),
				MinimumHeightRequest = 64,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
			};

			Children.Add(titleLabel, 0, 0);
		}

		public BaseElement Element
		{
			get => (BaseElement)GetValue(ElementProperty);
			set => SetValue(ElementProperty, value);
		}

		private static void ElementChanged(BindableObject bindable, object oldValue, object newValue)
		{
            // A null value or a value that is not a BaseElement returns early, so clearing Element
            // leaves the previous text and visibility in place.
            if (!(bindable is ElementHeaderControl control) || !(newValue is BaseElement element))
            {
                return;
            }

			// The header hides only when both strings are blank or whitespace. A subtitle alone
			// still shows the header.
			if (String.IsNullOrWhiteSpace(element.Title) &&
				String.IsNullOrWhiteSpace(element.Subtitle))
			{
				control.IsVisible = false;
				return;
			}

			control.IsVisible = true;
			// The plain title is set first, so it shows even when no header aspect is configured.
			control.titleLabel.Text = element.Title;

			if (AppManager.Instance.CurrentConfiguration.HeaderAspect != null)
			{
				control.BackgroundColor = AppManager.Instance.CurrentConfiguration.HeaderAspect.BackgroundColor.ToXamarinColor();
				control.titleLabel.TextColor = AppManager.Instance.CurrentConfiguration.HeaderAspect.PrimaryColor.ToXamarinColor();

				// This check uses IsNullOrEmpty rather than IsNullOrWhiteSpace, so a
				// whitespace-only subtitle still gets its own span. For example, Subtitle "Old"
				// and Title "Town" render as "Old Town", with "Old" in the secondary color.
				if (!String.IsNullOrEmpty(element.Subtitle))
				{
					control.titleLabel.FormattedText = new FormattedString
					{
						Spans =
						{
							new Span 
							{
								// The trailing space separates the subtitle from the title span
								// that follows it.
								Text = element.Subtitle + " ",
								ForegroundColor = AppManager.Instance.CurrentConfiguration.HeaderAspect.SecondaryColor.ToXamarinColor(),
								FontFamily = Device.OnPlatform<String>("OpenSans-Regular", "Fonts/OpenSans-Regular.ttf#OpenSans-Regular", ""),
								FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
							},
							new Span
							{
								Text = element.Title,
								ForegroundColor = AppManager.Instance.CurrentConfiguration.HeaderAspect.PrimaryColor.ToXamarinColor(),
								FontFamily = Device.OnPlatform<String>("OpenSans-Regular", "Fonts/OpenSans-Regular.ttf#OpenSans-Regular", ""),
								FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
							}
						}
					};
				}
			}
		}
	}
}
