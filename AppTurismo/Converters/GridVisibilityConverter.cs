/*
 * Turns a bound boolean into a Grid row or column size: false collapses it to zero, true gives it
 * one star share of the free space. Only one-way bindings work, because ConvertBack throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace AppTurismo.Converters
{
    /// <summary>
    /// Converts a boolean value to a multipurpose value: can hide the column or convert to GridLength.Star
    /// </summary>
    public class GridVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {


                if ((bool)value == false)
                    return new GridLength(0);
                else
                    return new GridLength(1, GridUnitType.Star);
            }
            catch
            {
                // A null or non-boolean value makes the cast above throw, so the column falls back
                // to staying visible at one star.
                return new GridLength(1, GridUnitType.Star);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Only one way bindings are supported with this converter");
        }
        
    }
}
