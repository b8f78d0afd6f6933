// Stand-in for Prism.Forms 7.0 (Prism.Navigation): the navigation service and the navigation-aware interfaces.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Prism.Navigation
{
    public interface INavigationService
    {
        Task<bool> GoBackAsync(NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);

        Task NavigateAsync(string name, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
    }

    public interface INavigatingAware
    {
        void OnNavigatingTo(NavigationParameters parameters);
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(NavigationParameters parameters);

        void OnNavigatedTo(NavigationParameters parameters);
    }

    public interface INavigationAware : INavigatingAware, INavigatedAware
    {
    }

    /// <summary>Page type of each name registered for navigation.</summary>
    public static class PageNavigationRegistry
    {
        private static readonly Dictionary<string, Type> _pages = new Dictionary<string, Type>();

        public static void Register(string name, Type pageType) => _pages[name] = pageType;

        public static Type GetPageType(string name) => _pages.TryGetValue(name, out var type) ? type : null;
    }
}
