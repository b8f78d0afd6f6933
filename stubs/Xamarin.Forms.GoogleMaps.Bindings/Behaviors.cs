// Stand-in for Xamarin.Forms.GoogleMaps.Bindings: behaviors that take the map's BindingContext, hand the map's own pin
// collection to the view-model (one-way to source) and run a command on pin / info-window clicks.
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Xamarin.Forms.GoogleMaps.Bindings
{
    public abstract class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        protected T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            bindable.BindingContextChanged -= OnBindingContextChanged;
            AssociatedObject = null;
            base.OnDetachingFrom(bindable);
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = AssociatedObject.BindingContext;
        }
    }

    public class BindingPinsBehavior : BehaviorBase<Map>
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(ObservableCollection<Pin>), typeof(BindingPinsBehavior), null, BindingMode.OneWayToSource);

        public ObservableCollection<Pin> Value
        {
            get { return (ObservableCollection<Pin>)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        protected override void OnAttachedTo(Map bindable)
        {
            base.OnAttachedTo(bindable);
            Value = (ObservableCollection<Pin>)bindable.Pins;
        }
    }

    /// <summary>Runs its Command with the map event's arguments.</summary>
    public abstract class CommandBehaviorBase : BehaviorBase<Map>
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(CommandBehaviorBase), null);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        protected void Run(EventArgs e)
        {
            if (Command?.CanExecute(e) == true)
                Command.Execute(e);
        }
    }

    public class PinClickedToCommandBehavior : CommandBehaviorBase
    {
        protected override void OnAttachedTo(Map bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.PinClicked += OnPinClicked;
        }

        protected override void OnDetachingFrom(Map bindable)
        {
            bindable.PinClicked -= OnPinClicked;
            base.OnDetachingFrom(bindable);
        }

        void OnPinClicked(object sender, PinClickedEventArgs e)
        {
            Run(e);
        }
    }

    public class InfoWindowClickedToCommandBehavior : CommandBehaviorBase
    {
        protected override void OnAttachedTo(Map bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.InfoWindowClicked += OnInfoWindowClicked;
        }

        protected override void OnDetachingFrom(Map bindable)
        {
            bindable.InfoWindowClicked -= OnInfoWindowClicked;
            base.OnDetachingFrom(bindable);
        }

        void OnInfoWindowClicked(object sender, InfoWindowClickedEventArgs e)
        {
            Run(e);
        }
    }
}
