/*
 * XAML markup extension that uses its Text as a key into the embedded Localization resources. On
 * iOS and Android it looks the key up in the device culture. A missing entry returns the key
 * itself and a null key returns an empty string.
 */
namespace AppTurismo
{
    using AppTurismo.Interfaces;
    using AppTurismo.Resources;
    using System;
    using System.Globalization;
    using System.Reflection;
    using System.Resources;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        /// <summary>
        /// Lazy builds the ResourceManager on the first lookup and shares that one instance across
        /// all extensions.
        /// </summary>
        private static readonly Lazy<ResourceManager> ResMgr = new Lazy<ResourceManager>(() => new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly));
        private readonly CultureInfo ci = null;

        const string ResourceId = "AppTurismo.Resources.Localization";

        public string Text { get; set; }

        public TranslateExtension()
        {
            if (Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "Android")
            {
                // Each instance captures the culture when it is constructed; elsewhere ci stays
                // null, so lookups use the current UI culture.
                ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            }
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
            {
                return string.Empty;
            }

            var translation = ResMgr.Value.GetString(Text, ci);

            if (translation == null)
            {
                // A missing entry falls back to the key, so a key such as "Home" with no entry
                // displays "Home".
                translation = Text;
            }

            return translation;
        }
    }
}
