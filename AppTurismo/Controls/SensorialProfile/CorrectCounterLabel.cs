/*
 * Extends the sent-profiles label with a second bindable count and rebuilds the label's formatted
 * text whenever either value changes. The inherited collection callback and this class's own
 * callback both call the overridden UpdateString, so this three-span layout replaces the base
 * two-span one.
 */
using System;
using Xamarin.Forms;

namespace AppTurismo.Controls.SensorialProfile
{
    /// <summary>
    /// Label personalizado que muestra el numero de perfiles enviados y correctos
    /// </summary>
    class CorrectCounterLabel : SentCounterLabel
    {
        public int CorrectNumber
        {
            get { return (int)GetValue(CorrectNumberProperty); }
            set { SetValue(CorrectNumberProperty, value); }
        }

        /// <summary>
        /// A redraw happens only when the value actually changes, so setting the same number again
        /// does not rebuild the text.
        /// </summary>
        public static readonly BindableProperty CorrectNumberProperty =
            BindableProperty.Create(propertyName: "CorrectNumber",
                                    returnType: typeof(int),
                                    declaringType: typeof(CorrectCounterLabel),
                                    defaultValue: 0,
                                    defaultBindingMode: BindingMode.OneWay,
                                    validateValue: null,
                                    propertyChanged: OnCorrectNumberChanged);

        static void OnCorrectNumberChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var label = bindable as CorrectCounterLabel;
            label?.UpdateString();
        }

        /// <summary>
        /// Builds a bold span with both counts, a light middle span and a bold closing span. For
        /// example, with CorrectNumber 3 and five sent profiles the first span is 3, then
        /// ProfiliOf, then 5. A null collection counts as 0.
        /// </summary>
        protected override void UpdateString()
        {
            FormattedString str = new FormattedString();
            str.Spans.Add(new Span { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontFamily = Application.Current.Resources["boldLabelFontFamily"] as OnPlatform<string>,
                Text = CorrectNumber + AppTurismo.Resources.Localization.ProfiliOf + (SentProfiles?.Count ?? 0) });

            str.Spans.Add(new Span { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontFamily = Application.Current.Resources["lightLabelFontFamily"] as OnPlatform<string>,
                Text = AppTurismo.Resources.Localization.ProfiliAre});

            str.Spans.Add(new Span { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), 
                FontFamily = Application.Current.Resources["boldLabelFontFamily"] as OnPlatform<string>,
                Text = AppTurismo.Resources.Localization.ProfiliCorrect});

            FormattedText = str;
        }
    }
}
