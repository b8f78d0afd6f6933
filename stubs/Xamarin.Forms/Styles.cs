// Stand-in for Xamarin.Forms styles, triggers and per-platform values: Style/Setter, DataTrigger, OnPlatform<T>/On.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    [ContentProperty("Value")]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }

        internal void Apply(BindableObject target, bool fromStyle)
        {
            if (Value is BindingBase binding)
                target.SetBinding(Property, binding);
            else if (fromStyle)
                target.SetValueFromStyle(Property, Value);
            else
                target.SetValue(Property, Value);
        }
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style(Type targetType) => TargetType = targetType ?? throw new ArgumentNullException(nameof(targetType));

        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();

        internal void Apply(VisualElement target)
        {
            foreach (var setter in Setters)
                setter.Apply(target, true);
            foreach (var trigger in Triggers)
                target.Triggers.Add(trigger);
        }

        /// <summary>
        /// Only the triggers and the bindings from setters are taken off here, so plain values a
        /// setter put on the target stay after Unapply. Xamarin.Forms also clears the values its
        /// style setters applied.
        /// </summary>
        internal void Unapply(VisualElement target)
        {
            foreach (var trigger in Triggers)
                target.Triggers.Remove(trigger);
            foreach (var setter in Setters)
                if (setter.Value is BindingBase)
                    target.RemoveBinding(setter.Property);
        }
    }

    public abstract class TriggerBase : BindableObject
    {
        internal TriggerBase(Type targetType) => TargetType = targetType;

        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        internal abstract void AttachTo(BindableObject bindable);
        internal abstract void DetachFrom(BindableObject bindable);
    }

    /// <summary>Binds its Binding on the element; while the value equals Value (converted to the value's type) its Setters apply, and the old values come back after.</summary>
    [ContentProperty("Setters")]
    public sealed class DataTrigger : TriggerBase
    {
        readonly Dictionary<BindableObject, Dictionary<BindableProperty, object>> _saved = new Dictionary<BindableObject, Dictionary<BindableProperty, object>>();
        BindableProperty _conditionProperty;

        public DataTrigger(Type targetType) : base(targetType)
        {
        }

        public BindingBase Binding { get; set; }
        public object Value { get; set; }

        internal override void AttachTo(BindableObject bindable)
        {
            _conditionProperty = _conditionProperty ?? BindableProperty.CreateAttached("DataTriggerCondition", typeof(object), typeof(DataTrigger), null,
                propertyChanged: (b, o, n) => Evaluate(b, n));
            if (Binding != null)
                bindable.SetBinding(_conditionProperty, Binding);
        }

        internal override void DetachFrom(BindableObject bindable)
        {
            if (_conditionProperty == null)
                return;
            bindable.RemoveBinding(_conditionProperty);
            Evaluate(bindable, null, true);
        }

        void Evaluate(BindableObject bindable, object value, bool detaching = false)
        {
            bool match = !detaching && Matches(value);
            bool applied = _saved.ContainsKey(bindable);
            if (match && !applied)
            {
                _saved[bindable] = Setters.ToDictionary(s => s.Property, s => bindable.GetValue(s.Property));
                foreach (var setter in Setters)
                    setter.Apply(bindable, false);
            }
            else if (!match && applied)
            {
                foreach (var pair in _saved[bindable])
                    bindable.SetValue(pair.Key, pair.Value);
                _saved.Remove(bindable);
            }
        }

        bool Matches(object value)
        {
            if (value == null || Value == null)
                return value == null && Value == null;
            return ValueConverter.TryConvert(Value, value.GetType(), out var expected) && Equals(expected, value);
        }
    }

    public class On
    {
        [TypeConverter(typeof(ListStringTypeConverter))]
        public IList<string> Platform { get; set; }
        public object Value { get; set; }
    }

    /// <summary>A value per platform, chosen by Device.RuntimePlatform when converted to T.</summary>
    [ContentProperty("Platforms")]
    public class OnPlatform<T>
    {
        bool _hasDefault;
        T _default;

        public IList<On> Platforms { get; } = new List<On>();

        public T Default
        {
            get => _default;
            set
            {
                _hasDefault = true;
                _default = value;
            }
        }

        [Obsolete]
        public T iOS { get; set; }

        [Obsolete]
        public T Android { get; set; }

#pragma warning disable 612
        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            // A null OnPlatform gives default(T) in this stub. Xamarin.Forms reads Platforms
            // without a null check, so the same cast throws NullReferenceException there.
            if (onPlatform == null)
                return default(T);
            foreach (var on in onPlatform.Platforms)
                if (on.Platform != null && on.Platform.Contains(Device.RuntimePlatform))
                    return ValueConverter.TryConvert(on.Value, typeof(T), out var value) ? (T)value : default(T);
            if (Device.RuntimePlatform == Device.iOS && !Equals(onPlatform.iOS, default(T)))
                return onPlatform.iOS;
            if (Device.RuntimePlatform == Device.Android && !Equals(onPlatform.Android, default(T)))
                return onPlatform.Android;
            return onPlatform._hasDefault ? onPlatform._default : default(T);
        }
#pragma warning restore 612
    }
}
