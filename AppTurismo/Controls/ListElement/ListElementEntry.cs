/*
 * Builds a list row with a fixed-height thumbnail next to two stacked labels, a bold title above a
 * plain subtitle, and adds the finished row to the base view at position 0, 0. Both labels get
 * their text from binding paths, TargetListElementItem.Title and TargetListElementItem.Subtitle.
 * Those paths are resolved against whatever BindingContext the row is given, so the row shows
 * whichever item the caller binds it to.
 */
using AppTurismo.Controls;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace AppTurismo.Controls.ListElement
{
    class ListElementEntry: CustomViewButton
    {
        private Label titleLabel;
        private Label subtitleLabel;
        private StackLayout labelsStack;
        private StackLayout mainStack;
        private CachedImage thumbnail;

        public ListElementEntry()
        {
            mainStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 4,
                Spacing = 4,
            };

            // Fills all the space the thumbnail leaves, so the labels take the rest of the row's
            // width and its full height.
            labelsStack = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // The title is pushed to the bottom of its half and the subtitle to the top of its
            // half, so the two lines sit together near the vertical middle of the row.
            titleLabel = new Label
            {
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.EndAndExpand,
                VerticalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold,
            };
            titleLabel.SetBinding(Label.TextProperty, "TargetListElementItem.Title");

            subtitleLabel = new Label
            {
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
            };
            subtitleLabel.SetBinding(Label.TextProperty, "TargetListElementItem.Subtitle");

            // The height is fixed at 40, and AspectFit scales the image to fit inside that height
            // without cropping it.
            thumbnail = new CachedImage
            {
                HeightRequest = 40,
                Aspect = Xamarin.Forms.Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            labelsStack.Children.Add(titleLabel);
            labelsStack.Children.Add(subtitleLabel);
            mainStack.Children.Add(thumbnail);
            mainStack.Children.Add(labelsStack);
            Children.Add(mainStack, 0, 0);
        }

    }
}
