// Stand-in for Xamarin.Forms bindings: Binding/BindingBase, IValueConverter and the engine that keeps a target property and a source path in step.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";

        public Binding()
        {
        }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null, string stringFormat = null, object source = null)
        {
            // Unlike Xamarin.Forms, whose Binding(string path, ...) constructor throws for a null
            // or blank path, this stub stores any path; a null, empty or "." path binds to the
            // source object itself.
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    // One applied binding: reads the source path (re-subscribing along dotted paths) and writes back for TwoWay/OneWayToSource.
    internal sealed class BindingExpression
    {
        readonly BindableObject _target;
        readonly BindableProperty _property;
        internal readonly BindingBase Binding;
        readonly string[] _parts;
        readonly List<(INotifyPropertyChanged, PropertyChangedEventHandler)> _subscriptions = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        object _context;
        bool _busy;

        public BindingExpression(BindableObject target, BindableProperty property, BindingBase binding)
        {
            _target = target;
            _property = property;
            Binding = binding;
            var path = (binding as Binding)?.Path?.Trim();
            // Xamarin.Forms also parses indexer steps such as "Items[0]" in a path. This stub only
            // splits on dots, and TryGet rejects indexed properties, so a path with brackets never
            // resolves and the target gets the property's default value.
            _parts = string.IsNullOrEmpty(path) || path == Xamarin.Forms.Binding.SelfPath ? new string[0] : path.Split('.').Select(p => p.Trim()).ToArray();
        }

        BindingMode Mode => Binding.Mode == BindingMode.Default ? _property.DefaultBindingMode : Binding.Mode;

        object Source => (Binding as Binding)?.Source ?? _context;

        public void Apply(object context)
        {
            _context = context;
            Refresh(true);
        }

        public void Unapply()
        {
            foreach (var (o, h) in _subscriptions)
                o.PropertyChanged -= h;
            _subscriptions.Clear();
        }

        void Refresh(bool fromApply)
        {
            Unapply();
            var mode = Mode;
            object current = Source;
            bool resolved = true;
            for (int i = 0; i < _parts.Length; i++)
            {
                if (current == null)
                {
                    resolved = false;
                    break;
                }
                if (mode != BindingMode.OneTime && current is INotifyPropertyChanged npc)
                {
                    var name = _parts[i];
                    bool last = i == _parts.Length - 1;
                    PropertyChangedEventHandler h = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                        {
                            if (last && Mode == BindingMode.OneWayToSource)
                                return;
                            Refresh(false);
                        }
                    };
                    npc.PropertyChanged += h;
                    _subscriptions.Add((npc, h));
                }
                if (!TryGet(current, _parts[i], out current))
                {
                    resolved = false;
                    break;
                }
            }
            if (mode == BindingMode.OneWayToSource)
            {
                if (fromApply)
                    TargetChanged();
                return;
            }
            object value;
            if (resolved)
                value = Convert(current);
            else
                value = _property.DefaultValue;
            _busy = true;
            try
            {
                _target.SetValueCore(_property, value, false, true);
            }
            finally
            {
                _busy = false;
            }
        }

        object Convert(object value)
        {
            var b = Binding as Binding;
            if (b?.Converter != null)
                value = b.Converter.Convert(value, _property.ReturnType, b.ConverterParameter, CultureInfo.CurrentUICulture);
            if (Binding.StringFormat != null && value != null)
                value = string.Format(Binding.StringFormat, value);
            return value;
        }

        // The target property changed outside of this binding: write it back for TwoWay / OneWayToSource.
        public void TargetChanged()
        {
            var mode = Mode;
            if (_busy || _parts.Length == 0 || (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource))
                return;
            object owner = Source;
            for (int i = 0; i < _parts.Length - 1 && owner != null; i++)
                if (!TryGet(owner, _parts[i], out owner))
                    owner = null;
            var prop = owner == null ? null : FindProperty(owner.GetType(), _parts[_parts.Length - 1]);
            if (prop == null || !prop.CanWrite)
                return;
            object value = _target.GetValue(_property);
            if (Binding is Binding b && b.Converter != null)
                value = b.Converter.ConvertBack(value, prop.PropertyType, b.ConverterParameter, CultureInfo.CurrentUICulture);
            if (!ValueConverter.TryConvert(value, prop.PropertyType, out value))
                return;
            _busy = true;
            try
            {
                prop.SetValue(owner, value);
            }
            finally
            {
                _busy = false;
            }
        }

        static bool TryGet(object obj, string name, out object value)
        {
            var prop = FindProperty(obj.GetType(), name);
            if (prop == null || !prop.CanRead || prop.GetIndexParameters().Length > 0)
            {
                value = null;
                return false;
            }
            value = prop.GetValue(obj);
            return true;
        }

        internal static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null)
                    return p;
            }
            foreach (var i in type.GetInterfaces())
            {
                var p = i.GetProperty(name);
                if (p != null)
                    return p;
            }
            return null;
        }
    }

    // Value conversion shared by SetValue and bindings: enums, IConvertible, implicit operators, TypeConverters for strings.
    internal static class ValueConverter
    {
        public static bool TryConvert(object value, Type target, out object result)
        {
            result = value;
            if (value == null)
                return !target.IsValueType || Nullable.GetUnderlyingType(target) != null;
            if (target.IsInstanceOfType(value))
                return true;
            var type = Nullable.GetUnderlyingType(target) ?? target;
            try
            {
                if (type.IsEnum)
                {
                    if (value is string s)
                        result = Enum.Parse(type, s, true);
                    else
                        result = Enum.ToObject(type, value);
                    return true;
                }
                var op = FindImplicit(value.GetType(), type);
                if (op != null)
                {
                    var arg = value;
                    var pType = op.GetParameters()[0].ParameterType;
                    if (!pType.IsInstanceOfType(arg))
                        arg = System.Convert.ChangeType(arg, pType, CultureInfo.InvariantCulture);
                    result = op.Invoke(null, new[] { arg });
                    return true;
                }
                if (value is string str && type.GetCustomAttribute<TypeConverterAttribute>() is TypeConverterAttribute tca)
                {
                    var conv = (TypeConverter)Activator.CreateInstance(Type.GetType(tca.ConverterTypeName, true));
                    result = conv.ConvertFromInvariantString(str);
                    return true;
                }
                if (type == typeof(string))
                {
                    result = System.Convert.ToString(value, CultureInfo.InvariantCulture);
                    return true;
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                {
                    result = System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException || e is OverflowException || e is InvalidOperationException)
            {
            }
            result = null;
            return false;
        }

        static MethodInfo FindImplicit(Type from, Type to)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            MethodInfo numeric = null;
            foreach (var m in from.GetMethods(flags).Concat(to.GetMethods(flags)))
            {
                if (m.Name != "op_Implicit" || !to.IsAssignableFrom(m.ReturnType))
                    continue;
                var p = m.GetParameters()[0].ParameterType;
                if (p.IsAssignableFrom(from))
                    return m;
                if (p.IsPrimitive && from.IsPrimitive)
                    numeric = numeric ?? m;
            }
            return numeric;
        }
    }
}
