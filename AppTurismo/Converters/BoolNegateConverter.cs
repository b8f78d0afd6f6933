/*
 * Inverts a bool in both directions for bindings: anything that is not true, including null or a
 * non-bool value, converts to true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace AppTurismo.Converters
{
    public class BoolNegateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
