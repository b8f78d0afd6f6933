// Stand-in for Xamarin.Forms.CarouselView (pre-release package): realises one view per item from ItemTemplate (BindingContext = item),
// follows collection changes and keeps Position (two-way) within the items; the realised views are its logical children.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms
{
    public class CarouselView : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselView), null, propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselView), null, propertyChanged: (b, o, n) => ((CarouselView)b).Realise());

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselView), 0, BindingMode.TwoWay);

        readonly List<View> views = new List<View>();

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public int Position
        {
            get { return (int)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        protected override IEnumerable<Element> ChildElements() => base.ChildElements().Concat(views);

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var carousel = (CarouselView)bindable;
            if (oldValue is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= carousel.OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += carousel.OnCollectionChanged;
            carousel.Realise();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Realise();

        void Realise()
        {
            foreach (var view in views)
                view.Parent = null;
            views.Clear();
            var template = ItemTemplate;
            if (template != null && ItemsSource != null)
                foreach (var item in ItemsSource)
                {
                    var view = (View)template.CreateContent();
                    view.BindingContext = item;
                    view.Parent = this;
                    views.Add(view);
                }
            if (views.Count > 0 && Position >= views.Count)
                Position = views.Count - 1;
        }
    }
}
