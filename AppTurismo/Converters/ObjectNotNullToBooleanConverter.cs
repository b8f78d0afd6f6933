using System;
using System.Globalization;
using Xamarin.Forms;

namespace AppTurismo.Converters
{
    /// <summary>
    /// True when the value is set (a string must not be empty).
    /// </summary>
    public class ObjectNotNullToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only null and the empty string give false. Whitespace, zero and false all count as
            // set.
            return value != null && !(value is string text && text.Length == 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Only one way bindings are supported with this converter");
        }
    }
}
