using AppTurismo.Droid.Services;
using AppTurismo.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(BaseUrl))]
namespace AppTurismo.Droid.Services
{
    /// <summary>
    /// The folder the web view reads the local files of generated HTML from: the app's assets.
    /// </summary>
    public class BaseUrl : IBaseUrl
    {
        public string Get()
        {
            // This path reads from the packaged assets; the trailing slash lets file names be
            // appended directly.
            return "file:///android_asset/";
        }
    }
}
