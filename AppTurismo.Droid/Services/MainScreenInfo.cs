/*
 * Reports the Android display density, in pixels per density-independent unit (for example 2 on an
 * xhdpi screen), read through the application context.
 */
using AppTurismo.Droid.Services;
using AppTurismo.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(MainScreenInfo))]
namespace AppTurismo.Droid.Services
{
    public class MainScreenInfo : IMainScreenInfo
    {
        public float GetDensity()
        {
            return Android.App.Application.Context.Resources.DisplayMetrics.Density;
        }
    }
}
