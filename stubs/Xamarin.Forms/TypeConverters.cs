// Stand-in for Xamarin.Forms type converters: the literal formats the app's XAML uses (colours, thicknesses, options, lengths, bounds, sources, font sizes, lists).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class TypeConverterAttribute : Attribute
    {
        public TypeConverterAttribute(Type type) => ConverterTypeName = type.AssemblyQualifiedName;
        public TypeConverterAttribute(string typeName) => ConverterTypeName = typeName;
        public string ConverterTypeName { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) => Name = name;
        public string Name { get; }
    }

    public abstract class TypeConverter
    {
        public virtual bool CanConvertFrom(Type sourceType) => sourceType == typeof(string);

        public virtual object ConvertFrom(CultureInfo culture, object o) => ConvertFromInvariantString(o?.ToString());

        /// <summary>
        /// The base class throws NotImplementedException here, and ConvertFrom calls this method.
        /// In Xamarin.Forms the calls run the other way: ConvertFromInvariantString passes the
        /// invariant culture to ConvertFrom, and an unconverted value gives null rather than an
        /// exception.
        /// </summary>
        public virtual object ConvertFromInvariantString(string value) => throw new NotImplementedException();

        internal static double[] Numbers(string value, Type type, params int[] counts)
        {
            var parts = (value ?? "").Split(',').Select(p => p.Trim()).ToArray();
            if (counts.Contains(parts.Length))
            {
                var result = new double[parts.Length];
                if (parts.Select((p, i) => double.TryParse(p, NumberStyles.Number, CultureInfo.InvariantCulture, out result[i])).All(ok => ok))
                    return result;
            }
            throw new InvalidOperationException($"Cannot convert \"{value}\" into {type}");
        }
    }

    public class ColorTypeConverter : TypeConverter
    {
        /// <summary>
        /// Only "#" hex strings and public static Color field names, with or without a "Color."
        /// prefix, are read here. The rgb(), rgba(), hsl() and hsla() forms that Xamarin.Forms
        /// accepts throw InvalidOperationException in this stub.
        /// </summary>
        public override object ConvertFromInvariantString(string value)
        {
            value = value?.Trim();
            if (value != null && value.StartsWith("#"))
            {
                var c = Color.FromHex(value);
                if (!c.IsDefault)
                    return c;
            }
            else if (value != null)
            {
                var name = value.StartsWith("Color.") ? value.Substring(6) : value;
                var field = typeof(Color).GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                if (field != null)
                    return field.GetValue(null);
            }
            throw new InvalidOperationException($"Cannot convert \"{value}\" into {typeof(Color)}");
        }
    }

    public class ThicknessTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var n = Numbers(value, typeof(Thickness), 1, 2, 4);
            return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
        }
    }

    public class LayoutOptionsConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var name = value?.Trim();
            if (name != null && name.StartsWith("LayoutOptions."))
                name = name.Substring(14);
            var field = name == null ? null : typeof(LayoutOptions).GetField(name, BindingFlags.Public | BindingFlags.Static);
            if (field == null)
                throw new InvalidOperationException($"Cannot convert \"{value}\" into {typeof(LayoutOptions)}");
            return field.GetValue(null);
        }
    }

    public class GridLengthTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var v = value?.Trim() ?? "";
            if (string.Equals(v, "auto", StringComparison.OrdinalIgnoreCase))
                return GridLength.Auto;
            if (v == "*")
                return GridLength.Star;
            if (v.EndsWith("*") && double.TryParse(v.TrimEnd('*'), NumberStyles.Number, CultureInfo.InvariantCulture, out var star))
                return new GridLength(star, GridUnitType.Star);
            if (double.TryParse(v, NumberStyles.Number, CultureInfo.InvariantCulture, out var abs))
                return new GridLength(abs);
            throw new InvalidOperationException($"Cannot convert \"{value}\" into {typeof(GridLength)}");
        }
    }

    public class RowDefinitionCollectionTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var result = new RowDefinitionCollection();
            foreach (var part in value.Split(','))
                result.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString(part) });
            return result;
        }
    }

    public class ColumnDefinitionCollectionTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var result = new ColumnDefinitionCollection();
            foreach (var part in value.Split(','))
                result.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString(part) });
            return result;
        }
    }

    /// <summary>"x,y,width,height"; for AbsoluteLayout bounds the keyword AutoSize stands for -1.</summary>
    public class RectangleTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var text = value?.Replace("AutoSize", "-1");
            var n = Numbers(text, typeof(Rectangle), 4);
            return new Rectangle(n[0], n[1], n[2], n[3]);
        }
    }

    public sealed class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => (ImageSource)value;
    }

    public sealed class FileImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => (FileImageSource)value;
    }

    public class WebViewSourceTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => (WebViewSource)value;
    }

    /// <summary>Numbers, or a NamedSize name resolved through Device.GetNamedSize.</summary>
    public class FontSizeConverter : TypeConverter
    {
        /// <summary>
        /// A NamedSize such as "Large" is always measured for Label in this stub, whatever element
        /// the value is for. Xamarin.Forms uses the type of the target element when the XAML
        /// service provider supplies it, so a Button's "Large" can differ from a Label's.
        /// </summary>
        public override object ConvertFromInvariantString(string value)
        {
            var v = value?.Trim();
            if (double.TryParse(v, NumberStyles.Number, CultureInfo.InvariantCulture, out var size))
                return size;
            if (Enum.TryParse<NamedSize>(v, true, out var named))
                return Device.GetNamedSize(named, typeof(Label));
            throw new InvalidOperationException($"Cannot convert \"{value}\" into {typeof(double)}");
        }
    }

    public class ListStringTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
            => value?.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList() ?? new List<string>();
    }
}
