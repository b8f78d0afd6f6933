/*
 * Turns a page title into the text for the navigation bar. The result follows the static
 * NavigationBarType setting, not only the bound value.
 */
using System;
using System.Globalization;
using AppTurismo.Managers;
using AppTurismo.Model;
using Xamarin.Forms;

namespace AppTurismo.Converters
{
    /// <summary>
    /// The navigation bar title as StaticAppConfiguration.NavigationBarType wants it: none under the logo, the app name or the page title.
    /// </summary>
    public class NavigationBarTitleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (StaticAppConfiguration.NavigationBarType)
            {
                case StaticAppConfiguration.NavigationBarDisplayType.AppName:
                    // Uses the loaded configuration's title. Before AppManager.Init or a loaded
                    // configuration, it falls back to the page title and then to an empty string.
                    return AppManager.Instance?.CurrentConfiguration?.title ?? value ?? string.Empty;
                case StaticAppConfiguration.NavigationBarDisplayType.PageTitle:
                    return value ?? string.Empty;
                default:
                    // Any other display type, such as the logo, shows no text at all.
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Only one way bindings are supported with this converter");
        }
    }
}
