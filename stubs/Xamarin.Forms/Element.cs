// Stand-in for Xamarin.Forms element tree: Element, VisualElement, View, gestures, behaviors, name scopes and animations (which end at once).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class ElementEventArgs : EventArgs
    {
        public ElementEventArgs(Element element) => Element = element;
        public Element Element { get; }
    }

    public abstract class Element : BindableObject
    {
        Element _parent;

        public event EventHandler<ElementEventArgs> ChildAdded;

        /// <summary>
        /// Xamarin.Forms throws InvalidOperationException when AutomationId is set a second time;
        /// this stub lets it be overwritten freely.
        /// </summary>
        public string AutomationId { get; set; }

        public Element Parent
        {
            get => _parent;
            set
            {
                if (_parent == value)
                    return;
                OnPropertyChanging();
                _parent = value;
                if (value?.BindingContext != null)
                    SetInheritedBindingContext(this, value.BindingContext);
                OnPropertyChanged();
            }
        }

        /// <summary>Every element below this one that a tree walk needs (children, content, pages, cells, toolbar items, gestures...).</summary>
        public IEnumerable<Element> LogicalChildren => ChildElements().Where(e => e != null);

        protected virtual IEnumerable<Element> ChildElements() => Enumerable.Empty<Element>();

        internal override void PropagateBindingContext(object context)
        {
            foreach (var child in LogicalChildren.ToList())
                SetInheritedBindingContext(child, context);
        }

        protected virtual void OnChildAdded(Element child)
        {
            child.Parent = this;
            ChildAdded?.Invoke(this, new ElementEventArgs(child));
        }

        protected virtual void OnChildRemoved(Element child)
        {
            if (child.Parent == this)
                child.Parent = null;
        }

        internal void AddChild(Element child) => OnChildAdded(child);
        internal void RemoveChild(Element child) => OnChildRemoved(child);

        // Sets the parent of an element held in a property (content, detail...), unparenting the old one.
        internal void ReplaceChild(Element oldValue, Element newValue)
        {
            if (oldValue != null)
                OnChildRemoved(oldValue);
            if (newValue != null)
                OnChildAdded(newValue);
        }

        public object FindByName(string name)
        {
            for (BindableObject e = this; e != null; e = (e as Element)?.Parent)
            {
                var scope = NameScope.GetNameScope(e);
                if (scope != null)
                    return scope.FindByName(name);
            }
            return null;
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => (T)element.FindByName(name);
    }

    // A live list of child elements: adding/removing sets Parent (and so the inherited BindingContext).
    internal class ElementCollection<T> : ObservableCollection<T> where T : class
    {
        readonly Element _owner;

        internal ElementCollection(Element owner) => _owner = owner;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (item is Element e)
                _owner.AddChild(e);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            if (item is Element e)
                _owner.RemoveChild(e);
        }

        protected override void SetItem(int index, T item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            var old = this.ToList();
            base.ClearItems();
            foreach (var e in old.OfType<Element>())
                _owner.RemoveChild(e);
        }
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        /// <summary>
        /// Xamarin.Forms clamps Opacity to the range 0 to 1 through a coerce callback; this stub
        /// stores any double as given, so 1.5 or -0.2 reads back unchanged.
        /// </summary>
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty TranslationXProperty = BindableProperty.Create(nameof(TranslationX), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty TranslationYProperty = BindableProperty.Create(nameof(TranslationY), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty XProperty = BindableProperty.Create(nameof(X), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty YProperty = BindableProperty.Create(nameof(Y), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => { ((Style)o)?.Unapply((VisualElement)b); ((Style)n)?.Apply((VisualElement)b); });

        readonly ObservableCollection<Behavior> _behaviors = new ObservableCollection<Behavior>();
        readonly ObservableCollection<TriggerBase> _triggers = new ObservableCollection<TriggerBase>();
        ResourceDictionary _resources;
        INavigation _navigation;

        public VisualElement()
        {
            _behaviors.CollectionChanged += (s, e) => Attach(e, b => ((Behavior)b).AttachTo(this), b => ((Behavior)b).DetachFrom(this));
            _triggers.CollectionChanged += (s, e) => Attach(e, t => ((TriggerBase)t).AttachTo(this), t => ((TriggerBase)t).DetachFrom(this));
        }

        static void Attach(NotifyCollectionChangedEventArgs e, Action<object> attach, Action<object> detach)
        {
            foreach (var o in e.OldItems ?? new object[0])
                detach(o);
            foreach (var o in e.NewItems ?? new object[0])
                attach(o);
        }

        public event EventHandler SizeChanged;

        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public double X => (double)GetValue(XProperty);
        public double Y => (double)GetValue(YProperty);
        public double Width => (double)GetValue(WidthProperty);
        public double Height => (double)GetValue(HeightProperty);
        public Rectangle Bounds => new Rectangle(X, Y, Width, Height);
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public IList<Behavior> Behaviors => _behaviors;
        public IList<TriggerBase> Triggers => _triggers;

        public ResourceDictionary Resources
        {
            get => _resources ?? (_resources = new ResourceDictionary());
            set => _resources = value;
        }

        public INavigation Navigation => _navigation ?? (_navigation = new NavigationProxy(this));

        internal override void PropagateBindingContext(object context)
        {
            base.PropagateBindingContext(context);
            // Xamarin.Forms does not pass an element's BindingContext on to its behaviors; this
            // stub does, so bindings inside a behavior resolve here but stay empty in the real
            // framework unless they are given a source.
            foreach (var b in _behaviors)
                SetInheritedBindingContext(b, context);
        }

        /// <summary>Places the element (no layout pass runs: the host or a test sets sizes this way); raises SizeChanged when the size changes.</summary>
        public void Layout(Rectangle bounds)
        {
            bool sizeChanged = bounds.Width != Width || bounds.Height != Height;
            SetValue(XProperty, bounds.X);
            SetValue(YProperty, bounds.Y);
            SetValue(WidthProperty, bounds.Width);
            SetValue(HeightProperty, bounds.Height);
            if (sizeChanged)
                SizeChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool Focus()
        {
            // Xamarin.Forms forwards focus requests to the platform through FocusChangeRequested
            // and returns false when nothing handles them; this stub sets IsFocused itself and
            // returns true for any enabled element, and nothing here ever clears IsFocused.
            if (!IsEnabled)
                return false;
            SetValue(IsFocusedProperty, true);
            return true;
        }

        /// <summary>
        /// Empty in this stub; in Xamarin.Forms this raises MeasureInvalidated and queues a new
        /// layout pass.
        /// </summary>
        protected void InvalidateMeasure()
        {
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));

        readonly ElementCollection<IGestureRecognizer> _gestures;

        public View() => _gestures = new ElementCollection<IGestureRecognizer>(this);

        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers => _gestures;

        protected override IEnumerable<Element> ChildElements() => base.ChildElements().Concat(_gestures.OfType<Element>());
    }

    public interface IGestureRecognizer : INotifyPropertyChanged
    {
    }

    public class GestureRecognizer : Element, IGestureRecognizer
    {
    }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) => Parameter = parameter;
        public object Parameter { get; }
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(System.Windows.Input.ICommand), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create(nameof(NumberOfTapsRequired), typeof(int), typeof(TapGestureRecognizer), 1);

        public event EventHandler Tapped;

        public System.Windows.Input.ICommand Command { get => (System.Windows.Input.ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }

        /// <summary>Stand-in hook: a tap on <paramref name="sender"/> runs Command(CommandParameter) when it can execute, then Tapped.</summary>
        public void SendTapped(View sender)
        {
            var command = Command;
            if (command != null && command.CanExecute(CommandParameter))
                command.Execute(CommandParameter);
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
        }
    }

    public abstract class Behavior : BindableObject
    {
        protected Behavior(Type associatedType) => AssociatedType = associatedType;

        protected Type AssociatedType { get; }

        /// <summary>
        /// Xamarin.Forms throws InvalidOperationException when the bindable is not an instance of
        /// AssociatedType; this stub has no such check, so a mismatch only fails later as an
        /// InvalidCastException in Behavior&lt;T&gt;.
        /// </summary>
        internal void AttachTo(BindableObject bindable)
        {
            // This copies the element's BindingContext into the behavior, which Xamarin.Forms does
            // not do; a behavior that passes here may lack its context under the real framework.
            if (bindable.BindingContext != null && !IsSet(BindingContextProperty))
                SetInheritedBindingContext(this, bindable.BindingContext);
            OnAttachedTo(bindable);
        }

        internal void DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);

        protected virtual void OnAttachedTo(BindableObject bindable)
        {
        }

        protected virtual void OnDetachingFrom(BindableObject bindable)
        {
        }
    }

    public abstract class Behavior<T> : Behavior where T : BindableObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        protected override void OnAttachedTo(BindableObject bindable)
        {
            base.OnAttachedTo(bindable);
            OnAttachedTo((T)bindable);
        }

        protected virtual void OnAttachedTo(T bindable)
        {
        }

        protected override void OnDetachingFrom(BindableObject bindable)
        {
            OnDetachingFrom((T)bindable);
            base.OnDetachingFrom(bindable);
        }

        protected virtual void OnDetachingFrom(T bindable)
        {
        }
    }

    public class Easing
    {
        readonly Func<double, double> _func;

        public Easing(Func<double, double> easingFunc) => _func = easingFunc;

        public static readonly Easing Linear = new Easing(x => x);
        public static readonly Easing SinInOut = new Easing(x => -Math.Cos(Math.PI * x) / 2 + 0.5);
        public static readonly Easing CubicInOut = new Easing(x => x < 0.5 ? 4 * x * x * x : 1 - Math.Pow(-2 * x + 2, 3) / 2);

        public double Ease(double v) => _func(v);
    }

    /// <summary>Animations: no frames are drawn, so each one ends at once at its final value.</summary>
    public static class ViewExtensions
    {
        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null)
        {
            view.Opacity = opacity;
            // In Xamarin.Forms the result is true only when the animation was cancelled and false
            // when it ran to the end, so returning true here reports a cancellation; length and
            // easing are ignored. TranslateTo below returns the same way.
            return Task.FromResult(true);
        }

        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
        {
            view.TranslationX = x;
            view.TranslationY = y;
            return Task.FromResult(true);
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);

        readonly Dictionary<string, object> _names = new Dictionary<string, object>();

        public object FindByName(string name) => _names.TryGetValue(name, out var o) ? o : null;

        public void RegisterName(string name, object scopedElement)
        {
            if (_names.ContainsKey(name))
                throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
            _names[name] = scopedElement;
        }

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);

        public static void SetNameScope(BindableObject bindable, INameScope value) => bindable.SetValue(NameScopeProperty, value);
    }
}
