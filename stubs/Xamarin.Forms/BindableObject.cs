// Stand-in for Xamarin.Forms (BindableObject, BindableProperty): property store with defaults, callbacks, bindings and change notification.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
    public delegate object CoerceValueDelegate(BindableObject bindable, object value);
    public delegate object CreateDefaultValueDelegate(BindableObject bindable);

    public sealed class BindableProperty
    {
        BindableProperty() { }

        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        /// <summary>
        /// IsReadOnly is fixed at false in this stub, unlike Xamarin.Forms, where it is true for
        /// properties made through CreateReadOnly.
        /// </summary>
        public bool IsReadOnly => false;
        internal bool IsAttached;
        internal ValidateValueDelegate Validate;
        internal BindingPropertyChangedDelegate Changed;
        internal BindingPropertyChangingDelegate Changing;
        internal CoerceValueDelegate Coerce;
        internal CreateDefaultValueDelegate DefaultCreator;

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null, BindingMode defaultBindingMode = BindingMode.OneWay,
            ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            else if (defaultValue != null && !returnType.IsInstanceOfType(defaultValue) && ValueConverter.TryConvert(defaultValue, returnType, out var d))
                defaultValue = d;
            return new BindableProperty
            {
                PropertyName = propertyName, ReturnType = returnType, DeclaringType = declaringType, DefaultValue = defaultValue,
                DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode,
                Validate = validateValue, Changed = propertyChanged, Changing = propertyChanging, Coerce = coerceValue, DefaultCreator = defaultValueCreator,
            };
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode = BindingMode.OneWay,
            ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            var p = Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator);
            p.IsAttached = true;
            return p;
        }

        public override string ToString() => PropertyName;
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject), null,
            propertyChanged: (b, o, n) => b.BindingContextPropertyChanged());

        class Slot
        {
            public object Value;
            public bool Set;
            public bool FromStyle;
            public BindingExpression Binding;
        }

        readonly Dictionary<BindableProperty, Slot> _slots = new Dictionary<BindableProperty, Slot>();
        bool _contextSetExplicitly;
        internal object InheritedContext;

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        Slot GetSlot(BindableProperty property, bool create)
        {
            if (!_slots.TryGetValue(property, out var slot) && create)
            {
                slot = new Slot { Value = property.DefaultCreator != null ? property.DefaultCreator(this) : property.DefaultValue };
                _slots[property] = slot;
            }
            return slot;
        }

        public object GetValue(BindableProperty property)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));
            var slot = GetSlot(property, property.DefaultCreator != null);
            return slot != null ? slot.Value : property.DefaultValue;
        }

        public bool IsSet(BindableProperty property) => _slots.TryGetValue(property, out var s) && s.Set;

        public void SetValue(BindableProperty property, object value)
        {
            if (property == BindingContextProperty)
                _contextSetExplicitly = true;
            SetValueCore(property, value, true, false);
        }

        internal void SetValueFromStyle(BindableProperty property, object value)
        {
            var slot = GetSlot(property, false);
            if (slot != null && slot.Set && !slot.FromStyle)
                return;
            SetValueCore(property, value, true, false);
            GetSlot(property, true).FromStyle = true;
        }

        internal bool SetValueCore(BindableProperty property, object value, bool throwOnBadType, bool fromBinding)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));
            // If a value cannot be converted, or is null for a non-nullable value type, the stub
            // throws ArgumentException when throwOnBadType is set, as it is for SetValue.
            // Xamarin.Forms instead logs a warning and leaves the property unchanged.
            if (value != null && !property.ReturnType.IsInstanceOfType(value))
            {
                if (!ValueConverter.TryConvert(value, property.ReturnType, out var converted))
                {
                    if (throwOnBadType)
                        throw new ArgumentException($"Value of type {value.GetType()} is not assignable to {property.PropertyName} ({property.ReturnType})");
                    return false;
                }
                value = converted;
            }
            else if (value == null && property.ReturnType.IsValueType && Nullable.GetUnderlyingType(property.ReturnType) == null)
            {
                if (throwOnBadType)
                    throw new ArgumentException($"Null is not assignable to {property.PropertyName} ({property.ReturnType})");
                return false;
            }
            if (property.Validate != null && !property.Validate(this, value))
                throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
            if (property.Coerce != null)
                value = property.Coerce(this, value);
            var slot = GetSlot(property, true);
            slot.FromStyle = false;
            var old = slot.Value;
            // The stub compares every property with Equals. Xamarin.Forms compares BindingContext
            // by reference, so there a new context that equals the old one still raises the change
            // events.
            bool same = Equals(old, value);
            if (!same)
            {
                property.Changing?.Invoke(this, old, value);
                OnPropertyChanging(property.PropertyName);
            }
            slot.Value = value;
            slot.Set = true;
            // The stub keeps every binding when a value is set directly and only pushes the value
            // back through it. Xamarin.Forms's SetValue removes a OneWay binding from the property
            // instead.
            if (!fromBinding)
                slot.Binding?.TargetChanged();
            if (!same)
            {
                property.Changed?.Invoke(this, old, value);
                OnPropertyChanged(property.PropertyName);
            }
            return true;
        }

        public void ClearValue(BindableProperty property)
        {
            if (!_slots.TryGetValue(property, out var slot))
                return;
            if (property == BindingContextProperty)
                _contextSetExplicitly = false;
            var old = slot.Value;
            var value = property == BindingContextProperty ? InheritedContext : property.DefaultCreator != null ? property.DefaultCreator(this) : property.DefaultValue;
            bool same = Equals(old, value);
            if (!same)
            {
                property.Changing?.Invoke(this, old, value);
                OnPropertyChanging(property.PropertyName);
            }
            slot.Value = value;
            slot.Set = false;
            slot.FromStyle = false;
            if (slot.Binding == null)
                _slots.Remove(property);
            if (!same)
            {
                property.Changed?.Invoke(this, old, value);
                OnPropertyChanged(property.PropertyName);
            }
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null)
                throw new ArgumentNullException(nameof(targetProperty));
            if (binding == null)
                throw new ArgumentNullException(nameof(binding));
            RemoveBinding(targetProperty);
            var slot = GetSlot(targetProperty, true);
            slot.Binding = new BindingExpression(this, targetProperty, binding);
            slot.Binding.Apply(targetProperty == BindingContextProperty ? InheritedContext : BindingContext);
        }

        public void RemoveBinding(BindableProperty property)
        {
            if (_slots.TryGetValue(property, out var slot) && slot.Binding != null)
            {
                slot.Binding.Unapply();
                slot.Binding = null;
            }
        }

        internal BindingBase GetBinding(BindableProperty property) => _slots.TryGetValue(property, out var s) ? s.Binding?.Binding : null;

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (bindable == null)
                return;
            bindable.InheritedContext = value;
            var slot = bindable.GetSlot(BindingContextProperty, false);
            if (slot?.Binding != null)
            {
                slot.Binding.Apply(value);
                return;
            }
            if (bindable._contextSetExplicitly)
                return;
            bindable.SetValueCore(BindingContextProperty, value, false, true);
        }

        void BindingContextPropertyChanged()
        {
            var context = BindingContext;
            foreach (var slot in new List<Slot>(_slots.Values))
                if (slot.Binding != null && slot != GetSlot(BindingContextProperty, false))
                    slot.Binding.Apply(context);
            PropagateBindingContext(context);
            OnBindingContextChanged();
        }

        internal virtual void PropagateBindingContext(object context)
        {
        }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null) => PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

        protected void UnapplyBindings()
        {
            foreach (var slot in _slots.Values)
                slot.Binding?.Unapply();
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
    }
}
