using System;
using System.Globalization;
using Xamarin.Forms;

namespace AppTurismo.Converters
{
    /// <summary>
    /// Writes the number into the parameter when it is a format ("{0} posti"), else before it as a suffix.
    /// </summary>
    public class IntToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var format = parameter as string;
            if (string.IsNullOrEmpty(format))
                return value?.ToString() ?? string.Empty;
            // A parameter without "{0}" is a suffix: 3 with "posti" gives "3 posti". With "{0}
            // posti" the value is formatted in the binding culture. A null value with a suffix
            // gives " posti".
            return format.Contains("{0}") ? string.Format(culture, format, value) : value + " " + format;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Only one way bindings are supported with this converter");
        }
    }
}
