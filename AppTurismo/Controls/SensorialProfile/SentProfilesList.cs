/*
 * Builds a side panel overlay: a translucent black backdrop covering the whole layout and a white
 * scrolling list pinned to the right edge at 60% of the width. IsOpen slides the list in or out
 * horizontally over 250 ms and shows or hides the whole control, while the backdrop's opacity
 * follows the list's offset. Tapping the backdrop runs CloseCommand unless a slide is in progress.
 * The list holds a single SentProfilesLabel sharing the SentProfiles collection, or a placeholder
 * message when the collection is empty, and is rebuilt on the main thread whenever the collection
 * or its contents change. Nothing moves until the list has reported a width.
 */
using FFImageLoading.Forms;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using AppTurismo.Model.SensorialProfile;
using Xamarin.Forms;

namespace AppTurismo.Controls.SensorialProfile
{
    /// <summary>
    /// A list to display user profiles
    /// </summary>
    public class SentProfilesList: AbsoluteLayout
    {
        #region Bindable Properties

        /// <summary>
        /// The default is null, the binding is TwoWay, and OnSentProfilesCollectionChanged runs on
        /// every assignment.
        /// </summary>
        public static readonly BindableProperty SentProfilesProperty = BindableProperty.Create(nameof(SentProfiles), typeof(System.Collections.ObjectModel.ObservableCollection<SensorialProfileLevel>), typeof(SentProfilesList), null, BindingMode.TwoWay, null, OnSentProfilesCollectionChanged);

        public System.Collections.ObjectModel.ObservableCollection<SensorialProfileLevel> SentProfiles
        {
            get
            {
                return (System.Collections.ObjectModel.ObservableCollection<SensorialProfileLevel>)GetValue(SentProfilesProperty);
            }
            set
            {
                SetValue(SentProfilesProperty, value);
            }
        }

        /// <summary>
        /// Executed with a null parameter when the backdrop is tapped. The tap handler does not
        /// change IsOpen itself, so whoever owns the command has to set it.
        /// </summary>
        public static readonly BindableProperty CloseCommandProperty = BindableProperty.Create(nameof(CloseCommand), typeof(ICommand), typeof(SentProfilesList), null, BindingMode.TwoWay);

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

        /// <summary>
        /// The default is false (closed), and every change triggers an animated UpdateOpened.
        /// </summary>
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SentProfilesList), false, BindingMode.TwoWay, propertyChanged: OnIsOpenChanged);

        public bool IsOpen
        {
            get
            {
                return (bool)GetValue(IsOpenProperty);
            }

            set
            {
                SetValue(IsOpenProperty, value);
            }
        }

        /// <summary>
        /// Called when IsOpen changes
        /// </summary>
        /// <param name="bindable"></param>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        static void OnIsOpenChanged(BindableObject bindable, object oldValue, object newValue)
        {
            SentProfilesList sentProfilesList = bindable as SentProfilesList;
            if (sentProfilesList != null)
            {
                sentProfilesList.UpdateOpened();
            }
        }

        /// <summary>
        /// Called when SentProfiles changes
        /// </summary>
        /// <param name="bindable"></param>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        static void OnSentProfilesCollectionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            SentProfilesList sentProfilesList = bindable as SentProfilesList;
            if (sentProfilesList == null)
            {
                return;
            }

            if (oldValue is System.Collections.ObjectModel.ObservableCollection<SensorialProfileLevel> oldCollection)
            {
                oldCollection.CollectionChanged -= sentProfilesList.UpdateCollection;
            }

            if (newValue is System.Collections.ObjectModel.ObservableCollection<SensorialProfileLevel> newCollection)
            {
                newCollection.CollectionChanged += sentProfilesList.UpdateCollection;
                // The rebuild itself is queued to the main thread inside UpdateStackElements.
                sentProfilesList.UpdateStackElements();
            }
        }

        /// <summary>
        /// Called when the SentProfiles collection changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void UpdateCollection(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateStackElements();
        }

        #endregion

        /// <summary>
        /// The backdrop behind the list, which also receives the taps that close the panel.
        /// </summary>
        private BoxView block;
        private StackLayout mainStack;
        private ScrollView scroll;
        /// <summary>
        /// The fraction of this layout's width given to the list, used as a proportional width in
        /// its layout bounds.
        /// </summary>
        private double listPercentWidth = 0.6;
        /// <summary>
        /// Becomes true once the list reports a width. Until then UpdateOpened does nothing,
        /// because the closed offset is that width.
        /// </summary>
        private bool widthLaidOut;
        /// <summary>
        /// True during an animated slide, and used to ignore backdrop taps so CloseCommand cannot
        /// run mid-animation.
        /// </summary>
        bool animating;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:AppTurismo.Controls.SensorialProfile.SentProfilesList"/> class.
        /// </summary>
        public SentProfilesList()
        {
            mainStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0),
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            block = new BoxView
            {
                Color = Color.Black,
                Opacity = 0.3f
            };

            TapGestureRecognizer blockTap = new TapGestureRecognizer();
            blockTap.Tapped += (object sender, EventArgs args) =>
            {
                // A tap during a slide is dropped, not queued.
                if (animating) return;
                CloseCommand?.Execute(null);
            };
            block.GestureRecognizers.Add(blockTap);

            scroll = new ScrollView
            {
                Padding = 0,
                Content = mainStack
            };

            // AbsoluteLayoutFlags.All makes all four values proportional. The backdrop spans 0 to
            // 1 on both axes, and the list at x = 1 with width 0.6 ends up right-aligned, because
            // a proportional x of 1 puts its right edge on the layout's right edge.
            Children.Add(block, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            Children.Add(scroll, new Rectangle(1, 0, listPercentWidth, 1), AbsoluteLayoutFlags.All);

            // Watching the list's own properties drives both the backdrop fade and the first
            // placement of the list.
            scroll.PropertyChanged += Scroll_PropertyChanged;
        }

        /// <summary>
        /// Handles the property changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event Args.</param>
        void Scroll_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TranslationX")
            {
                if (scroll.Width > 0)
                {
                    // Opacity falls linearly from 0.3 when fully open to 0 when fully off-screen.
                    // For example, width 300 and TranslationX 150 give (1 − 0.5) × 0.3 = 0.15.
                    block.Opacity = (1 - (scroll.TranslationX / scroll.Width)) * 0.3;
                }

            }
            else if (e.PropertyName == nameof(Width))
            {
                // Each width report places the list without animation at the offset that matches
                // IsOpen, so a width change while closed moves the list to the new off-screen
                // offset.
                widthLaidOut = true;
                UpdateOpened(false);
            }
        }

        void UpdateStackElements()
        {
            // Collection change events may arrive on any thread, so the children are replaced only
            // on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // The labels removed stop following the collection
                foreach (var sentProfilesLabel in mainStack.Children.OfType<SentProfilesLabel>())
                {
                    sentProfilesLabel.SentProfiles = null;
                }
                mainStack.Children.Clear();
                // SentProfiles is read when the queued action runs, not when it was queued.
                if (SentProfiles.Count > 0)
                {
                    // The label gets the same collection instance, so it subscribes to it itself.
                    // This list also replaces the label on every change, which makes the label's
                    // own handler redundant until it is detached on the next rebuild.
                    StackLayout sentProfilesStack = new SentProfilesLabel
                    {
                        Padding = new Thickness(10),
                        SentProfiles = SentProfiles
                    };
                    mainStack.Children.Add(sentProfilesStack);

                }
                else
                {
                    //Creating an empty state message
                    mainStack.Children.Add(new Label()
                    {
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        Margin = new Thickness(10),
                        HorizontalTextAlignment = TextAlignment.Start,
                        TextColor = Color.Black,
                        Text = AppTurismo.Resources.Localization.ProfiliSentProfilesEmptyPlaceholder,
                        FontFamily = Application.Current.Resources["lightLabelFontFamily"] as OnPlatform<string>,
                    });
                }
            });
        }

        /// <summary>
        /// Gets a label of the row.
        /// </summary>
        /// <returns>The label</returns>
        Xamarin.Forms.View GetProfileRow(SensorialProfileLevel profile)
        {
            StackLayout stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 6, 0, 0),
                Spacing = 0
            };
            //Create a lone boxview anyhow.
            stackLayout.Children.Add(new BoxView
            {
                Margin = new Thickness(0, 6, 0, 0),
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.Black
            });
            for (int i = 2; profile != null; profile = profile.parent)
            {
                FormattedString formattedText = new FormattedString();
                formattedText.Spans.Add(new Span
                {
                    ForegroundColor = Color.FromHex("#24B1CA"),
                    Text = "▶ ",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                });
                formattedText.Spans.Add(new Span
                {
                    ForegroundColor = Color.Black,
                    Text = profile.managedDescription,
                    FontFamily = Application.Current.Resources["lightLabelFontFamily"] as OnPlatform<string>,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                });
                stackLayout.Children.Insert(0, new Label
                {
                    Margin = new Thickness(10 + 20 * (i--), 0, 10, 0),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Start,
                    FormattedText = formattedText
                });
            }
            return stackLayout;
        }

        /// <summary>
        /// Shows or hides the list
        /// </summary>
        async void UpdateOpened(bool animated = true)
        {
            if (!widthLaidOut)
            {
                return;
            }

            // Open means an offset of 0, fully on screen. Closed means an offset equal to the
            // list's width, which pushes it past the right edge; for example, a width of 300 gives
            // a TranslationX of 300.
            var amount = IsOpen ? 0 : scroll.Width;

            if (!animated)
            {
                scroll.TranslationX = amount;
                // Without animation, visibility follows IsOpen at once, and any in-progress flag
                // is cleared.
                IsVisible = IsOpen;
                animating = false;
            }
            else
            {
                animating = true;
                // The control has to be visible during the slide so the motion shows when closing
                // as well as when opening.
                IsVisible = true;
                // TranslateTo animates TranslationX, and each step updates the backdrop opacity
                // through Scroll_PropertyChanged.
                await scroll.TranslateTo(amount, 0, 250, Easing.SinInOut);
                // IsOpen is read again after the await, so visibility matches its value at the end
                // of the slide.
                IsVisible = IsOpen;
                animating = false;
            }
        }
    }
}
