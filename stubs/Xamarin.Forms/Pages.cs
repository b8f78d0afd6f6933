// Stand-in for Xamarin.Forms pages and navigation: Page (toolbar, alerts, appearing), ContentPage, NavigationPage stack, MasterDetailPage, INavigation, iOS platform configuration.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;

namespace Xamarin.Forms
{
    public class Page : VisualElement, IElementConfiguration<Page>
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(FileImageSource), typeof(Page), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));

        readonly ElementCollection<ToolbarItem> _toolbarItems;
        bool _hasAppeared;

        public Page() => _toolbarItems = new ElementCollection<ToolbarItem>(this);

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public FileImageSource Icon { get => (FileImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public IList<ToolbarItem> ToolbarItems => _toolbarItems;

        /// <summary>True between SendAppearing and SendDisappearing: the page is on screen.</summary>
        internal bool HasAppeared => _hasAppeared;

        protected override IEnumerable<Element> ChildElements() => base.ChildElements().Concat(_toolbarItems);

        /// <summary>The page shown inside this one (a NavigationPage's current page, a MasterDetailPage's detail).</summary>
        internal virtual Page VisibleChild => null;

        /// <summary>
        /// With no PlatformHooks.DisplayAlert, the stub answers true at once. In Xamarin.Forms the
        /// platform shows the alert, and the task completes with the button the user picks.
        /// </summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
            => PlatformHooks.DisplayAlert != null ? PlatformHooks.DisplayAlert(this, title, message, accept, cancel) : Task.FromResult(true);

        public Task DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, null, cancel);

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        protected virtual bool OnBackButtonPressed() => VisibleChild?.SendBackButtonPressed() ?? false;

        /// <summary>The device's back button: true when the page handled it.</summary>
        public bool SendBackButtonPressed() => OnBackButtonPressed();

        /// <summary>Stand-in hook: the page becomes visible: OnAppearing, Appearing, then the same for the page shown inside it.</summary>
        public void SendAppearing()
        {
            if (_hasAppeared)
                return;
            _hasAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            VisibleChild?.SendAppearing();
        }

        /// <summary>Stand-in hook: the page stops being visible: first the page inside it, then OnDisappearing and Disappearing.</summary>
        public void SendDisappearing()
        {
            if (!_hasAppeared)
                return;
            _hasAppeared = false;
            VisibleChild?.SendDisappearing();
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        // Replaces the visible child page, moving "appeared" from one to the other when this page is on screen.
        internal void SwapVisible(Page oldPage, Page newPage)
        {
            if (!_hasAppeared || oldPage == newPage)
                return;
            oldPage?.SendDisappearing();
            newPage?.SendAppearing();
        }

        readonly Dictionary<Type, object> _platformConfigs = new Dictionary<Type, object>();

        public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform
        {
            if (!_platformConfigs.TryGetValue(typeof(T), out var config))
                _platformConfigs[typeof(T)] = config = new PlatformElementConfiguration<T, Page>(this);
            return (IPlatformElementConfiguration<T, Page>)config;
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => ((Element)b).ReplaceChild((Element)o, (Element)n));

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        protected override IEnumerable<Element> ChildElements() => base.ChildElements().Append(Content);
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page) => Page = page;
        public Page Page { get; }
    }

    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        void InsertPageBefore(Page page, Page before);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        void RemovePage(Page page);
    }

    // Page.Navigation: the stack of the nearest NavigationPage up the tree; modal pages live on the Application.
    internal sealed class NavigationProxy : INavigation
    {
        readonly VisualElement _owner;

        public NavigationProxy(VisualElement owner) => _owner = owner;

        NavigationPage Host
        {
            get
            {
                for (Element e = _owner; e != null; e = e.Parent)
                    if (e is NavigationPage n)
                        return n;
                return null;
            }
        }

        NavigationPage RequireHost => Host ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

        public IReadOnlyList<Page> NavigationStack => Host?.Stack ?? new Page[0];
        public IReadOnlyList<Page> ModalStack => Application.Current?.Modals ?? new Page[0];
        public void InsertPageBefore(Page page, Page before) => RequireHost.InsertPageBefore(page, before);
        public Task<Page> PopAsync() => RequireHost.PopAsync();
        public Task<Page> PopAsync(bool animated) => RequireHost.PopAsync();
        public Task<Page> PopModalAsync() => Application.Current.PopModal();
        public Task<Page> PopModalAsync(bool animated) => Application.Current.PopModal();
        public Task PopToRootAsync() => RequireHost.PopToRootAsync();
        public Task PopToRootAsync(bool animated) => RequireHost.PopToRootAsync();
        public Task PushAsync(Page page) => RequireHost.PushAsync(page);
        public Task PushAsync(Page page, bool animated) => RequireHost.PushAsync(page);
        public Task PushModalAsync(Page page) => Application.Current.PushModal(page);
        public Task PushModalAsync(Page page, bool animated) => Application.Current.PushModal(page);
        public void RemovePage(Page page) => RequireHost.RemovePage(page);
    }

    public class NavigationPage : Page
    {
        /// <summary>
        /// CurrentPageProperty is writable here. In Xamarin.Forms it is read-only, and only the
        /// NavigationPage sets it.
        /// </summary>
        public static readonly BindableProperty CurrentPageProperty = BindableProperty.Create(nameof(CurrentPage), typeof(Page), typeof(NavigationPage), null);

        readonly List<Page> _stack = new List<Page>();

        public NavigationPage()
        {
        }

        public NavigationPage(Page root) => PushAsync(root);

        public event EventHandler<NavigationEventArgs> Popped;

        public Page CurrentPage => (Page)GetValue(CurrentPageProperty);
        public Page RootPage => _stack.FirstOrDefault();

        internal IReadOnlyList<Page> Stack => _stack;
        internal override Page VisibleChild => CurrentPage;

        protected override IEnumerable<Element> ChildElements() => base.ChildElements().Concat(_stack);

        void UpdateCurrent(Page old)
        {
            SetValue(CurrentPageProperty, _stack.LastOrDefault());
            SwapVisible(old, CurrentPage);
        }

        public Task PushAsync(Page page) => PushAsync(page, true);

        /// <summary>
        /// animated is ignored in this stub, and so is it in every NavigationProxy overload that
        /// takes it. Xamarin.Forms passes it on, so the transition runs with or without animation.
        /// </summary>
        public Task PushAsync(Page page, bool animated)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (_stack.Contains(page))
                throw new InvalidOperationException("Page must not already have a parent.");
            var old = CurrentPage;
            _stack.Add(page);
            AddChild(page);
            UpdateCurrent(old);
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        public Task<Page> PopAsync(bool animated)
        {
            if (_stack.Count <= 1)
                return Task.FromResult<Page>(null);
            var page = _stack[_stack.Count - 1];
            _stack.RemoveAt(_stack.Count - 1);
            UpdateCurrent(page);
            RemoveChild(page);
            Popped?.Invoke(this, new NavigationEventArgs(page));
            return Task.FromResult(page);
        }

        public Task PopToRootAsync() => PopToRootAsync(true);

        public Task PopToRootAsync(bool animated)
        {
            if (_stack.Count <= 1)
                return Task.CompletedTask;
            var old = CurrentPage;
            var removed = _stack.Skip(1).ToList();
            _stack.RemoveRange(1, removed.Count);
            UpdateCurrent(old);
            foreach (var p in removed)
                RemoveChild(p);
            return Task.CompletedTask;
        }

        internal void InsertPageBefore(Page page, Page before)
        {
            // Unlike Xamarin.Forms, the stub does not reject a page that is already in the stack,
            // so the same page can end up in the stack twice.
            int index = _stack.IndexOf(before);
            if (index < 0)
                throw new ArgumentException("before must be a child of the NavigationPage", nameof(before));
            _stack.Insert(index, page);
            AddChild(page);
        }

        /// <summary>
        /// The stub quietly does nothing for a page that is not in the stack, and also for a root
        /// page that is the only page. Xamarin.Forms throws in both cases.
        /// </summary>
        internal void RemovePage(Page page)
        {
            if (page == CurrentPage && _stack.Count > 1)
            {
                PopAsync();
                return;
            }
            if (_stack.Remove(page))
                RemoveChild(page);
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage?.SendBackButtonPressed() == true)
                return true;
            if (_stack.Count > 1)
            {
                PopAsync();
                return true;
            }
            return false;
        }
    }

    public enum MasterBehavior { Default, SplitOnLandscape, Split, Popover, SplitOnPortrait }

    public class MasterDetailPage : Page
    {
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create(nameof(IsPresented), typeof(bool), typeof(MasterDetailPage), false);
        public static readonly BindableProperty IsGestureEnabledProperty = BindableProperty.Create(nameof(IsGestureEnabled), typeof(bool), typeof(MasterDetailPage), true);
        public static readonly BindableProperty MasterBehaviorProperty = BindableProperty.Create(nameof(MasterBehavior), typeof(MasterBehavior), typeof(MasterDetailPage), MasterBehavior.Default);

        Page _master;
        Page _detail;

        public bool IsPresented { get => (bool)GetValue(IsPresentedProperty); set => SetValue(IsPresentedProperty, value); }
        public bool IsGestureEnabled { get => (bool)GetValue(IsGestureEnabledProperty); set => SetValue(IsGestureEnabledProperty, value); }
        public MasterBehavior MasterBehavior { get => (MasterBehavior)GetValue(MasterBehaviorProperty); set => SetValue(MasterBehaviorProperty, value); }

        public Page Master
        {
            get => _master;
            // The stub accepts any value. Xamarin.Forms throws if Master is set to null after it
            // has had a page, and also if the new master page has no Title.
            set
            {
                if (_master == value)
                    return;
                OnPropertyChanging();
                ReplaceChild(_master, value);
                _master = value;
                OnPropertyChanged();
            }
        }

        public Page Detail
        {
            get => _detail;
            // The stub accepts null at any time. Xamarin.Forms throws if Detail is set to null
            // after it has had a page.
            set
            {
                if (_detail == value)
                    return;
                OnPropertyChanging();
                var old = _detail;
                ReplaceChild(old, value);
                _detail = value;
                SwapVisible(old, value);
                OnPropertyChanged();
            }
        }

        internal override Page VisibleChild => Detail;

        protected override IEnumerable<Element> ChildElements() => base.ChildElements().Append(_master).Append(_detail);

        protected override bool OnBackButtonPressed()
        {
            if (IsPresented && MasterBehavior != MasterBehavior.Split)
            {
                IsPresented = false;
                return true;
            }
            return Detail?.SendBackButtonPressed() ?? false;
        }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public interface IConfigPlatform
    {
    }

    public interface IConfigElement<out T> where T : Element
    {
        T Element { get; }
    }

    public interface IPlatformElementConfiguration<out TPlatform, out TElement> : IConfigElement<TElement> where TPlatform : IConfigPlatform where TElement : Element
    {
    }

    public interface IElementConfiguration<out TElement> where TElement : Element
    {
        IPlatformElementConfiguration<T, TElement> On<T>() where T : IConfigPlatform;
    }

    internal sealed class PlatformElementConfiguration<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement> where TPlatform : IConfigPlatform where TElement : Element
    {
        public PlatformElementConfiguration(TElement element) => Element = element;
        public TElement Element { get; }
    }

    public sealed class iOS : IConfigPlatform
    {
    }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    using FormsElement = Xamarin.Forms.Page;

    public static class Page
    {
        /// <summary>
        /// The stub only stores this flag. In Xamarin.Forms, when the flag is true the iOS renderer
        /// pads the page by the safe-area insets.
        /// </summary>
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.Create("UseSafeArea", typeof(bool), typeof(Page), false);

        public static bool GetUseSafeArea(BindableObject element) => (bool)element.GetValue(UseSafeAreaProperty);

        public static IPlatformElementConfiguration<iOS, FormsElement> SetUseSafeArea(this IPlatformElementConfiguration<iOS, FormsElement> config, bool value)
        {
            config.Element.SetValue(UseSafeAreaProperty, value);
            return config;
        }
    }
}
