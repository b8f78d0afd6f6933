// Stand-in for Xamarin.Forms.Xaml: the markup extensions and attributes the app's XAML and code use.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms.Xaml
{
    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IProvideValueTarget
    {
        object TargetObject { get; }
        object TargetProperty { get; }
    }

    [Flags]
    public enum XamlCompilationOptions
    {
        Skip = 1 << 0,
        Compile = 1 << 1,
    }

    // A no-op here: every page is loaded at run time by Extensions.LoadFromXaml.
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions)
        {
            XamlCompilationOptions = xamlCompilationOptions;
        }

        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    [ContentProperty("Path")]
    public sealed class BindingExtension : IMarkupExtension
    {
        public string Path { get; set; } = ".";
        public BindingMode Mode { get; set; } = BindingMode.Default;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public string StringFormat { get; set; }
        public object Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return new Binding(Path, Mode, Converter, ConverterParameter, StringFormat, Source);
        }
    }

    [ContentProperty("Key")]
    public sealed class StaticResourceExtension : IMarkupExtension
    {
        public string Key { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            object value;
            var loader = serviceProvider?.GetService(typeof(XamlLoader)) as XamlLoader;
            if (loader != null ? loader.TryFindResource(Key, out value) : XamlLoader.TryAppResource(Key, out value))
                return value;
            // A missing key throws KeyNotFoundException here, where Xamarin.Forms throws
            // XamlParseException.
            throw new KeyNotFoundException("StaticResource not found for key " + Key);
        }
    }

    [ContentProperty("Member")]
    public sealed class StaticExtension : IMarkupExtension
    {
        public string Member { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var loader = (XamlLoader)serviceProvider.GetService(typeof(XamlLoader));
            int dot = Member.LastIndexOf('.');
            var type = loader.ResolveTypeName(Member.Substring(0, dot));
            var name = Member.Substring(dot + 1);
            var field = type.GetField(name);
            if (field != null)
                return field.GetValue(null);
            var property = type.GetProperty(name);
            if (property != null)
                return property.GetValue(null);
            // A member that is neither a static field nor a static property throws
            // MissingMemberException here, where Xamarin.Forms throws XamlParseException.
            throw new MissingMemberException(type.FullName, name);
        }
    }

    [ContentProperty("Name")]
    public sealed class ReferenceExtension : IMarkupExtension
    {
        public string Name { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var loader = (XamlLoader)serviceProvider.GetService(typeof(XamlLoader));
            // An unknown name throws KeyNotFoundException here, where Xamarin.Forms throws
            // XamlParseException.
            return loader.Scope.FindByName(Name) ?? throw new KeyNotFoundException("x:Reference not found: " + Name);
        }
    }

    // {OnPlatform iOS='..', Android='..'}: the value for Device.RuntimePlatform; the loader converts it to the target type.
    public sealed class OnPlatformExtension : IMarkupExtension
    {
        public object Default { get; set; }
        public object Android { get; set; }
        public object iOS { get; set; }
        public object UWP { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // Only Android, iOS and UWP have their own values here, so macOS, Tizen, WPF and GTK
            // get Default. Xamarin.Forms' OnPlatformExtension has properties for those platforms
            // as well.
            switch (Device.RuntimePlatform)
            {
                case "Android": return Android ?? Default;
                case "iOS": return iOS ?? Default;
                case "UWP": return UWP ?? Default;
                default: return Default;
            }
        }
    }
}
