/*
 * Shows a fixed row of five star images in auto-width grid columns. Tapping a star sets Rating to
 * its 1-based position. OnStarsChanged redraws all five whenever Rating, EmptyStar or FullStar
 * changes. Rating binds two-way, so a tap updates the bound source before RatingChangedCommand
 * runs. CanChangeRating false stops taps but still lets Rating be set in code.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace AppTurismo.Controls
{
    /// <summary>
    /// Row of 5 stars: tapping a star sets Rating and runs RatingChangedCommand with it
    /// </summary>
    public class RatingSelector : Grid
    {
        const int Stars = 5;

        /// <summary>
        /// The range is not enforced: 0 or a negative value shows every star empty, and values
        /// above 5 show every star full.
        /// </summary>
        public static readonly BindableProperty RatingProperty = BindableProperty.Create(nameof(Rating), typeof(int), typeof(RatingSelector), 0, BindingMode.TwoWay, propertyChanged: OnStarsChanged);

        public static readonly BindableProperty CanChangeRatingProperty = BindableProperty.Create(nameof(CanChangeRating), typeof(bool), typeof(RatingSelector), true);

        public static readonly BindableProperty RatingChangedCommandProperty = BindableProperty.Create(nameof(RatingChangedCommand), typeof(ICommand), typeof(RatingSelector));

        public static readonly BindableProperty EmptyStarProperty = BindableProperty.Create(nameof(EmptyStar), typeof(string), typeof(RatingSelector), null, propertyChanged: OnStarsChanged);

        public static readonly BindableProperty FullStarProperty = BindableProperty.Create(nameof(FullStar), typeof(string), typeof(RatingSelector), null, propertyChanged: OnStarsChanged);

        public int Rating
        {
            get { return (int)GetValue(RatingProperty); }
            set { SetValue(RatingProperty, value); }
        }

        public bool CanChangeRating
        {
            get { return (bool)GetValue(CanChangeRatingProperty); }
            set { SetValue(CanChangeRatingProperty, value); }
        }

        public ICommand RatingChangedCommand
        {
            get { return (ICommand)GetValue(RatingChangedCommandProperty); }
            set { SetValue(RatingChangedCommandProperty, value); }
        }

        public string EmptyStar
        {
            get { return (string)GetValue(EmptyStarProperty); }
            set { SetValue(EmptyStarProperty, value); }
        }

        public string FullStar
        {
            get { return (string)GetValue(FullStarProperty); }
            set { SetValue(FullStarProperty, value); }
        }

        /// <summary>
        /// Filled in the constructor; OnStarsChanged reads all five entries.
        /// </summary>
        Image[] stars = new Image[Stars];

        public RatingSelector()
        {
            for (var i = 0; i < Stars; i++)
            {
                // Each lambda captures its own copy. If i itself were captured, every star would
                // read the loop's final value, 5.
                var rating = i + 1;
                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                stars[i] = new Image { Aspect = Aspect.AspectFit, WidthRequest = 32, HeightRequest = 32 };
                stars[i].GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => StarTapped(rating)) });
                Children.Add(stars[i], i, 0);
            }
        }

        void StarTapped(int rating)
        {
            if (!CanChangeRating)
                return;

            // The command still runs when the tapped star equals the current rating, even though
            // setting the same value does not redraw.
            Rating = rating;
            if (RatingChangedCommand != null && RatingChangedCommand.CanExecute(rating))
            {
                RatingChangedCommand.Execute(rating);
            }
        }

        static void OnStarsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as RatingSelector;
            for (var i = 0; i < Stars; i++)
            {
                // For example, with Rating 3 the stars at indexes 0 to 2 are full and those at 3
                // and 4 are empty.
                var star = i < control.Rating ? control.FullStar : control.EmptyStar;
                // A non-null string converts to an image source implicitly; null clears the image.
                control.stars[i].Source = star == null ? null : (ImageSource)star;
            }
        }
    }
}
