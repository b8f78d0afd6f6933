// Stand-in for Prism.Forms 7.0 (Prism.Navigation.PageNavigationService): URI navigation relative to the page the
// service is bound to ("/..." or no page: from Application.MainPage), building pages by their registered names.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public class PageNavigationService : INavigationService
    {
        private static bool _navigating;
        private readonly IContainerProvider _container;

        public PageNavigationService(IContainerProvider container)
        {
            _container = container;
        }

        /// <summary>The page whose view-model received this service (null: the application's service).</summary>
        public Page Page { get; set; }

        private Page CurrentPage => Page ?? Application.Current?.MainPage;

        /// <summary>
        /// Each segment is used whole as a registered page name. Unlike Prism, this stub parses no
        /// "?key=value" query into the parameters, runs no IConfirmNavigation check before leaving
        /// the current page and does not pass the animated flag on.
        /// </summary>
        public Task NavigateAsync(string name, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            var segments = new Queue<string>(name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
            return Process(name.StartsWith("/") ? null : CurrentPage, segments, parameters ?? new NavigationParameters(), useModalNavigation);
        }

        public async Task<bool> GoBackAsync(NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            parameters = parameters ?? new NavigationParameters();
            var page = CurrentPage;
            var navigationPage = page as NavigationPage ?? page?.Parent as NavigationPage;
            bool modal = useModalNavigation ?? navigationPage == null;
            var stack = modal ? page?.Navigation.ModalStack : navigationPage.Navigation.NavigationStack;
            if (stack == null || stack.Count < (modal ? 1 : 2))
                return false;
            var target = PageUtilities.VisiblePage(stack.Count > 1 ? stack[stack.Count - 2] : Application.Current.MainPage);

            // No IConfirmNavigation check runs before the pop, so a view-model cannot cancel going
            // back as it can in Prism.
            PageUtilities.Invoke<INavigatingAware>(target, a => a.OnNavigatingTo(parameters));
            Page popped = null;
            await WithoutSystemGoBack(async () => popped = modal ? await page.Navigation.PopModalAsync() : await navigationPage.PopAsync());
            if (popped == null)
                return false;
            // Prism also calls IDestructible.Destroy on the popped page and its view-model, but
            // this stub does not.
            PageUtilities.Invoke<INavigatedAware>(popped, a => a.OnNavigatedFrom(parameters));
            PageUtilities.Invoke<INavigatedAware>(target, a => a.OnNavigatedTo(parameters));
            return true;
        }

        private async Task Process(Page current, Queue<string> segments, NavigationParameters parameters, bool? useModalNavigation)
        {
            if (segments.Count == 0)
                return;
            var segment = segments.Dequeue();

            if (current == null)
            {
                var page = CreatePage(segment);
                await Process(page, segments, parameters, useModalNavigation);
                await Navigate(CurrentPage, page, parameters, () =>
                {
                    // The replaced main page is not destroyed through IDestructible, as Prism does
                    // with the pages an absolute navigation removes.
                    Application.Current.MainPage = page;
                    return Task.CompletedTask;
                });
            }
            else if (current is MasterDetailPage masterDetail)
            {
                var detail = masterDetail.Detail;
                if (detail != null && detail.GetType() == PageNavigationRegistry.GetPageType(segment))
                {
                    await Process(detail, segments, parameters, useModalNavigation);
                    await Navigate(null, detail, parameters, () => Present(masterDetail, null));
                    return;
                }
                var page = CreatePage(segment);
                await Process(page, segments, parameters, !(page is NavigationPage));
                await Navigate(detail, page, parameters, () => Present(masterDetail, page));
            }
            else if (current is NavigationPage navigationPage)
            {
                // Prism clears the stack: the segment becomes the only page (the root is kept when it is of that type).
                if (navigationPage.Navigation.NavigationStack.Count > 1)
                    await WithoutSystemGoBack(navigationPage.PopToRootAsync);
                var root = navigationPage.CurrentPage;
                if (root != null && root.GetType() == PageNavigationRegistry.GetPageType(segment))
                {
                    await Process(root, segments, parameters, false);
                    await Navigate(root, root, parameters, () => Task.CompletedTask);
                    return;
                }
                var page = CreatePage(segment);
                await Process(page, segments, parameters, false);
                await Navigate(root ?? navigationPage, page, parameters, async () =>
                {
                    await navigationPage.PushAsync(page);
                    if (root != null)
                        navigationPage.Navigation.RemovePage(root);
                });
            }
            else
            {
                var page = CreatePage(segment);
                if (!(useModalNavigation ?? !(current.Parent is NavigationPage)))
                {
                    var host = (NavigationPage)current.Parent;
                    await Navigate(current, page, parameters, () => host.PushAsync(page));
                    await Process(page, segments, parameters, useModalNavigation);
                }
                else
                {
                    await Process(page, segments, parameters, useModalNavigation);
                    await Navigate(current, page, parameters, () => current.Navigation.PushModalAsync(page));
                }
            }
        }

        private static async Task WithoutSystemGoBack(Func<Task> pop)
        {
            _navigating = true;
            try
            {
                await pop();
            }
            finally
            {
                _navigating = false;
            }
        }

        private static Task Present(MasterDetailPage masterDetail, Page detail)
        {
            masterDetail.IsPresented = false;
            if (detail != null)
                masterDetail.Detail = detail;
            return Task.CompletedTask;
        }

        private static async Task Navigate(Page from, Page to, NavigationParameters parameters, Func<Task> action)
        {
            PageUtilities.Invoke<INavigatingAware>(to, a => a.OnNavigatingTo(parameters));
            await action();
            PageUtilities.Invoke<INavigatedAware>(from, a => a.OnNavigatedFrom(parameters));
            PageUtilities.Invoke<INavigatedAware>(to, a => a.OnNavigatedTo(parameters));
        }

        private Page CreatePage(string segment)
        {
            var page = (Page)_container.Resolve(typeof(object), segment);
            if (ViewModelLocator.GetAutowireViewModel(page) == null)
                ViewModelLocator.SetAutowireViewModel(page, true);
            if (page is NavigationPage navigationPage)
                navigationPage.Popped += OnSystemGoBack;
            return page;
        }

        // A pop not made by this service (the device's back button): the popped page is left, the new top page is navigated to.
        private static void OnSystemGoBack(object sender, NavigationEventArgs e)
        {
            if (_navigating)
                return;
            var parameters = new NavigationParameters();
            PageUtilities.Invoke<INavigatedAware>(e.Page, a => a.OnNavigatedFrom(parameters));
            PageUtilities.Invoke<INavigatedAware>(((NavigationPage)sender).CurrentPage, a => a.OnNavigatedTo(parameters));
        }
    }

    internal static class PageUtilities
    {
        public static void Invoke<T>(Page page, Action<T> action) where T : class
        {
            if (page is T view)
                action(view);
            if (page?.BindingContext is T viewModel && !ReferenceEquals(viewModel, page))
                action(viewModel);
        }

        /// <summary>The page shown inside <paramref name="page"/>: a MasterDetailPage's Detail, a NavigationPage's CurrentPage.</summary>
        public static Page VisiblePage(Page page)
        {
            while (true)
            {
                if (page is MasterDetailPage masterDetail && masterDetail.Detail != null)
                    page = masterDetail.Detail;
                else if (page is NavigationPage navigationPage && navigationPage.CurrentPage != null)
                    page = navigationPage.CurrentPage;
                else
                    return page;
            }
        }

        /// <summary>The page the user sees: the top modal page, else the application's main page, walked down.</summary>
        public static Page CurrentVisiblePage()
        {
            var main = Application.Current?.MainPage;
            var modal = main?.Navigation.ModalStack;
            return VisiblePage(modal != null && modal.Count > 0 ? modal[modal.Count - 1] : main);
        }
    }
}
