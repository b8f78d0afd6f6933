/*
 * Shows how many profiles have been sent, as two-span formatted text that follows a bindable
 * ObservableCollection. The property-changed callback moves the CollectionChanged subscription
 * from the old collection to the new one. As a result, adding or removing items redraws the text,
 * as does replacing the collection. Every redraw goes through the virtual UpdateString, which
 * subclasses override to change the layout.
 */
using System;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using AppTurismo.Model.SensorialProfile;

namespace AppTurismo.Controls.SensorialProfile
{
    /// <summary>
    /// Label personalizado que muestra el numero de perfiles enviados
    /// </summary>
    class SentCounterLabel : Label
    {
        public ObservableCollection<SensorialProfileLevel> SentProfiles
        {
            get { return (ObservableCollection<SensorialProfileLevel>)GetValue(SentProfilesProperty); }
            set { SetValue(SentProfilesProperty, value); }
        }

        /// <summary>
        /// The callback runs only when the value changes, so the label shows no text until a
        /// collection is first assigned.
        /// </summary>
        public static readonly BindableProperty SentProfilesProperty =
            BindableProperty.Create(propertyName: "SentProfiles",
                                    returnType: typeof(ObservableCollection<SensorialProfileLevel>),
                                    declaringType: typeof(SentCounterLabel),
                                    defaultValue: null,
                                    defaultBindingMode: BindingMode.OneWay,
                                    validateValue: null,
                                    propertyChanged: OnSentProfilesCollectionChanged);

        /// <summary>
        /// Detaching from the old collection stops its changes from redrawing this label and drops
        /// the reference its event holds to the label. A null new value just redraws with a count
        /// of 0.
        /// </summary>
        static void OnSentProfilesCollectionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var label = bindable as SentCounterLabel;
            if (label != null)
            {
                // Unsubscribe from CollectionChanged on the old collection
                var oldCollection = oldValue as ObservableCollection<SensorialProfileLevel>;
                if (oldCollection != null)
                    oldCollection.CollectionChanged -= label.UpdateCollection;

                // Subscribe to CollectionChanged on the new collection
                var newCollection = newValue as ObservableCollection<SensorialProfileLevel>;
                if (newCollection != null)
                {
                    newCollection.CollectionChanged += label.UpdateCollection;
                }
                label.UpdateString();
            }
        }

        /// <summary>
        /// Any kind of collection change rebuilds the whole text from the current Count.
        /// </summary>
        private void UpdateCollection(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateString();
        }

        /// <summary>
        /// Actualiza el texto del label para reflejar el estado actual de los datos
        /// </summary>
        protected virtual void UpdateString()
        {
            // A light lead-in span is followed by a bold span with the count and its suffix; a
            // null collection counts as 0. The font families are looked up in the application
            // resources by key, so those keys must be defined.
            FormattedString str = new FormattedString
            {
                Spans = {
                    new Span { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                               FontFamily = Application.Current.Resources["lightLabelFontFamily"] as OnPlatform<string>,
                               Text = AppTurismo.Resources.Localization.ProfiliYouSent},
                    new Span { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                               FontFamily = Application.Current.Resources["boldLabelFontFamily"] as OnPlatform<string>,
                               Text = (SentProfiles?.Count ?? 0) + AppTurismo.Resources.Localization.ProfiliDescriptors}
                }
            };
            FormattedText = str;
        }
    }
}
