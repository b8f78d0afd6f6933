// Stand-in for Prism.Core/Prism.Forms (Prism.Ioc): the container interfaces and the page registration extensions.
using System;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void RegisterInstance(Type type, object instance);

        void RegisterSingleton(Type from, Type to);

        void Register(Type from, Type to);

        void Register(Type from, Type to, string name);

        bool IsRegistered(Type type);

        bool IsRegistered(Type type, string name);
    }

    public interface IContainerProvider
    {
        object Resolve(Type type);

        object Resolve(Type type, string name);
    }

    public interface IContainerExtension : IContainerRegistry, IContainerProvider
    {
        /// <summary>Builds the view-model of a view; a page's view-model receives an INavigationService bound to that page.</summary>
        object ResolveViewModelForView(object view, Type viewModelType);
    }

    public static class IContainerRegistryExtensions
    {
        public static void RegisterForNavigation<TView>(this IContainerRegistry containerRegistry, string name = null) where TView : Page
        {
            name = name ?? typeof(TView).Name;
            containerRegistry.Register(typeof(object), typeof(TView), name);
            PageNavigationRegistry.Register(name, typeof(TView));
        }

        public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry containerRegistry, string name = null)
            where TView : Page where TViewModel : class
        {
            containerRegistry.RegisterForNavigationWithViewModel<TView, TViewModel>(name);
        }

        public static void RegisterForNavigationWithViewModel<TView, TViewModel>(this IContainerRegistry containerRegistry, string name = null)
            where TView : Page where TViewModel : class
        {
            ViewModelLocationProvider.Register(typeof(TView).ToString(), typeof(TViewModel));
            containerRegistry.RegisterForNavigation<TView>(name);
        }
    }
}
