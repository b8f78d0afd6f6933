// Stand-in for Xamarin.Forms application services: Application, ResourceDictionary, Device, DependencyService, MessagingCenter, export attributes, and the host hooks (PlatformHooks).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        static Application s_current;
        readonly List<Page> _modals = new List<Page>();
        Page _mainPage;
        ResourceDictionary _resources;

        public Application() => s_current = this;

        public static Application Current
        {
            get => s_current;
            set => s_current = value;
        }

        public Page MainPage
        {
            get => _mainPage;
            // A null page is accepted here and leaves the application with no main page, while
            // Xamarin.Forms throws ArgumentNullException for null.
            set
            {
                if (_mainPage == value)
                    return;
                OnPropertyChanging();
                var shown = _modals.LastOrDefault() ?? _mainPage;
                foreach (var modal in _modals)
                    RemoveChild(modal);
                _modals.Clear();
                shown?.SendDisappearing();
                ReplaceChild(_mainPage, value);
                _mainPage = value;
                value?.SendAppearing();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Kept in memory only and empty on every run, while Xamarin.Forms loads the Properties
        /// saved by an earlier run.
        /// </summary>
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public ResourceDictionary Resources
        {
            get => _resources ?? (_resources = new ResourceDictionary());
            set => _resources = value;
        }

        internal IReadOnlyList<Page> Modals => _modals;

        protected override IEnumerable<Element> ChildElements() => new Element[] { _mainPage }.Concat(_modals);

        internal Task PushModal(Page page)
        {
            var shown = _modals.LastOrDefault() ?? _mainPage;
            _modals.Add(page);
            AddChild(page);
            shown?.SendDisappearing();
            page.SendAppearing();
            return Task.CompletedTask;
        }

        internal Task<Page> PopModal()
        {
            var page = _modals.LastOrDefault();
            if (page == null)
                return Task.FromResult<Page>(null);
            _modals.RemoveAt(_modals.Count - 1);
            page.SendDisappearing();
            RemoveChild(page);
            (_modals.LastOrDefault() ?? _mainPage)?.SendAppearing();
            return Task.FromResult(page);
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }

        /// <summary>Lifecycle entry points for the platform (the Android stand-in's activity).</summary>
        public void SendStart() => OnStart();

        /// <summary>
        /// Only OnSleep runs, while Xamarin.Forms also saves Properties when the application goes
        /// to sleep.
        /// </summary>
        public void SendSleep() => OnSleep();

        public void SendResume() => OnResume();
    }

    public class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> _inner = new Dictionary<string, object>();

        /// <summary>
        /// Only keys added to this dictionary are found, because there are no merged dictionaries
        /// or implicit styles to search, unlike the Xamarin.Forms ResourceDictionary.
        /// </summary>
        public object this[string key]
        {
            get => _inner.TryGetValue(key, out var v) ? v : throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            set => _inner[key] = value;
        }

        public ICollection<string> Keys => _inner.Keys;
        public ICollection<object> Values => _inner.Values;
        public int Count => _inner.Count;
        public bool IsReadOnly => false;
        public void Add(string key, object value) => _inner.Add(key, value);
        public bool ContainsKey(string key) => _inner.ContainsKey(key);
        public bool Remove(string key) => _inner.Remove(key);
        public bool TryGetValue(string key, out object value) => _inner.TryGetValue(key, out value);
        public void Clear() => _inner.Clear();
        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Contains(item);
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int index) => ((ICollection<KeyValuePair<string, object>>)_inner).CopyTo(array, index);
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Remove(item);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";

        public static string RuntimePlatform => Internals.PlatformHooks.RuntimePlatform;

        /// <summary>
        /// The action waits in the PlatformHooks queue and runs only when the host calls
        /// PlatformHooks.RunPending, whereas Xamarin.Forms posts it to the running UI thread's
        /// loop.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action) => Internals.PlatformHooks.MainContext.Post(_ => action(), null);

        /// <summary>Runs <paramref name="callback"/> on the main-thread queue every interval (real time) while it returns true.</summary>
        public static void StartTimer(TimeSpan interval, Func<bool> callback) => Internals.PlatformHooks.AddTimer(interval, callback);

        /// <summary>
        /// With no OpenUri hook set nothing happens, while Xamarin.Forms hands the URI to the
        /// platform, which opens it.
        /// </summary>
        public static void OpenUri(Uri uri) => Internals.PlatformHooks.OpenUri?.Invoke(uri);

        /// <summary>Android's sizes for the named font sizes.</summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            // The sizes depend neither on RuntimePlatform nor on the target type, so with
            // RuntimePlatform set to "iOS" this stub still gives Android's; Default, like any
            // other value, gives 14.
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());

        public static T OnPlatform<T>(T iOS, T Android, T WinPhone)
            => RuntimePlatform == Device.iOS ? iOS : RuntimePlatform == Device.Android ? Android : WinPhone;
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) => Implementor = implementorType;
        public Type Implementor { get; }
    }

    public abstract class HandlerAttribute : Attribute
    {
        protected HandlerAttribute(Type handler, Type target)
        {
            HandlerType = handler;
            TargetType = target;
        }

        /// <summary>The Forms element type.</summary>
        public Type HandlerType { get; }

        /// <summary>The platform type that handles it (the renderer).</summary>
        public Type TargetType { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    /// <summary>Finds implementations through [assembly: Dependency] (and Register); one shared instance per implementation.</summary>
    public static class DependencyService
    {
        static readonly object s_lock = new object();
        static readonly List<Type> s_types = new List<Type>();
        static readonly Dictionary<Type, object> s_instances = new Dictionary<Type, object>();
        static bool s_initialized;

        public static void Initialize(params Assembly[] assemblies)
        {
            lock (s_lock)
            {
                s_initialized = true;
                foreach (var assembly in assemblies)
                    foreach (var attribute in assembly.GetCustomAttributes<DependencyAttribute>())
                        if (!s_types.Contains(attribute.Implementor))
                            s_types.Add(attribute.Implementor);
            }
        }

        public static void Register<T>() where T : class => Register<T, T>();

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (s_lock)
                if (!s_types.Contains(typeof(TImpl)))
                    s_types.Insert(0, typeof(TImpl));
        }

        /// <summary>
        /// Takes no DependencyFetchTarget, so every call returns the cached shared instance, while
        /// Xamarin.Forms can also build a fresh one with DependencyFetchTarget.NewInstance.
        /// </summary>
        public static T Get<T>() where T : class
        {
            if (!s_initialized)
                Initialize(AppDomain.CurrentDomain.GetAssemblies());
            Type type;
            lock (s_lock)
                type = s_types.FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
            if (type == null)
                return null;
            lock (s_lock)
            {
                if (!s_instances.TryGetValue(type, out var instance))
                    s_instances[type] = instance = Activator.CreateInstance(type);
                return (T)instance;
            }
        }
    }

    public interface IMessagingCenter
    {
        void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class;
        void Send<TSender>(TSender sender, string message) where TSender : class;
        void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class;
        void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class;
        void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class;
        void Unsubscribe<TSender>(object subscriber, string message) where TSender : class;
    }

    /// <summary>Messages keyed by (message, sender type, argument type); a subscription may filter on one sender.</summary>
    public class MessagingCenter : IMessagingCenter
    {
        sealed class Subscription
        {
            /// <summary>
            /// Held by strong reference, so a subscriber that never unsubscribes keeps receiving
            /// and is never collected; Xamarin.Forms holds subscribers weakly and drops those that
            /// were collected.
            /// </summary>
            public object Subscriber;
            public object Source;
            public Action<object, object> Callback;
        }

        readonly Dictionary<(string, Type, Type), List<Subscription>> _subscriptions = new Dictionary<(string, Type, Type), List<Subscription>>();

        public static IMessagingCenter Instance { get; } = new MessagingCenter();

        void InnerSend(string message, Type senderType, Type argType, object sender, object args)
        {
            List<Subscription> list;
            lock (_subscriptions)
                list = _subscriptions.TryGetValue((message, senderType, argType), out var l) ? l.ToList() : null;
            foreach (var s in list ?? new List<Subscription>())
                if (s.Source == null || ReferenceEquals(s.Source, sender))
                    s.Callback(sender, args);
        }

        /// <summary>
        /// The callback is not checked for null here. Xamarin.Forms throws ArgumentNullException at
        /// Subscribe, while in this stub a null callback fails only when a matching message is
        /// sent.
        /// </summary>
        void InnerSubscribe(object subscriber, string message, Type senderType, Type argType, object source, Action<object, object> callback)
        {
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));
            lock (_subscriptions)
            {
                var key = (message, senderType, argType);
                if (!_subscriptions.TryGetValue(key, out var list))
                    _subscriptions[key] = list = new List<Subscription>();
                list.Add(new Subscription { Subscriber = subscriber, Source = source, Callback = callback });
            }
        }

        void InnerUnsubscribe(object subscriber, string message, Type senderType, Type argType)
        {
            lock (_subscriptions)
                if (_subscriptions.TryGetValue((message, senderType, argType), out var list))
                    list.RemoveAll(s => s.Subscriber == subscriber);
        }

        void IMessagingCenter.Send<TSender, TArgs>(TSender sender, string message, TArgs args) => InnerSend(message, typeof(TSender), typeof(TArgs), sender, args);
        void IMessagingCenter.Send<TSender>(TSender sender, string message) => InnerSend(message, typeof(TSender), null, sender, null);
        void IMessagingCenter.Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source)
            => InnerSubscribe(subscriber, message, typeof(TSender), typeof(TArgs), source, (s, a) => callback((TSender)s, (TArgs)a));
        void IMessagingCenter.Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source)
            => InnerSubscribe(subscriber, message, typeof(TSender), null, source, (s, a) => callback((TSender)s));
        void IMessagingCenter.Unsubscribe<TSender, TArgs>(object subscriber, string message) => InnerUnsubscribe(subscriber, message, typeof(TSender), typeof(TArgs));
        void IMessagingCenter.Unsubscribe<TSender>(object subscriber, string message) => InnerUnsubscribe(subscriber, message, typeof(TSender), null);

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class => Instance.Send(sender, message, args);
        public static void Send<TSender>(TSender sender, string message) where TSender : class => Instance.Send(sender, message);
        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
            => Instance.Subscribe(subscriber, message, callback, source);
        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
            => Instance.Subscribe(subscriber, message, callback, source);
        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class => Instance.Unsubscribe<TSender, TArgs>(subscriber, message);
        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class => Instance.Unsubscribe<TSender>(subscriber, message);
    }
}

namespace Xamarin.Forms.Internals
{
    /// <summary>Stand-in hooks for the host and tests: the platform name, the one main-thread queue, and the device's outputs.</summary>
    public static class PlatformHooks
    {
        sealed class Timer
        {
            public DateTime Due;
            public TimeSpan Interval;
            public Func<bool> Callback;
        }

        sealed class MainQueueContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Current == this)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Exception error = null;
                    Enqueue(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        catch (Exception e)
                        {
                            error = e;
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                    if (error != null)
                        throw error;
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        static readonly object s_lock = new object();
        static readonly Queue<Action> s_queue = new Queue<Action>();
        static readonly List<Timer> s_timers = new List<Timer>();
        static readonly MainQueueContext s_context = new MainQueueContext();

        /// <summary>
        /// Stays "Android" unless the host changes it, while in Xamarin.Forms
        /// Device.RuntimePlatform reports the platform actually running.
        /// </summary>
        public static string RuntimePlatform { get; set; } = "Android";

        public static SynchronizationContext MainContext => s_context;

        public static Action<Uri> OpenUri { get; set; }

        public static Func<Page, string, string, string, string, Task<bool>> DisplayAlert { get; set; }

        static void Enqueue(Action action)
        {
            lock (s_lock)
                s_queue.Enqueue(action);
        }

        internal static void AddTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (s_lock)
                s_timers.Add(new Timer { Due = DateTime.UtcNow + interval, Interval = interval, Callback = callback });
        }

        public static bool HasPending
        {
            get
            {
                lock (s_lock)
                    return s_queue.Count > 0 || s_timers.Any(t => t.Due <= DateTime.UtcNow);
            }
        }

        /// <summary>Runs queued actions and due timers on the calling thread (as the main thread) until none is left.</summary>
        public static void RunPending()
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(s_context);
            try
            {
                while (true)
                {
                    Action action = null;
                    Timer timer = null;
                    lock (s_lock)
                    {
                        if (s_queue.Count > 0)
                            action = s_queue.Dequeue();
                        else
                        {
                            timer = s_timers.Where(t => t.Due <= DateTime.UtcNow).OrderBy(t => t.Due).FirstOrDefault();
                            s_timers.Remove(timer);
                        }
                    }
                    if (action != null)
                        action();
                    else if (timer != null)
                    {
                        if (timer.Callback())
                        {
                            timer.Due = DateTime.UtcNow + timer.Interval;
                            lock (s_lock)
                                s_timers.Add(timer);
                        }
                    }
                    else
                        return;
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }
    }
}
