// Stand-in for Prism.Core (Prism.Events): one event object per type; subscribers run on the publisher's thread,
// the main thread (Device.BeginInvokeOnMainThread) or the thread pool. Subscriptions are kept by strong reference.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var e))
                    _events[typeof(TEventType)] = e = new TEventType();
                return (TEventType)e;
            }
        }
    }

    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }

    public class SubscriptionToken
    {
    }

    public abstract class EventBase
    {
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<(SubscriptionToken Token, Action<TPayload> Action, ThreadOption Thread)> _subscriptions = new List<(SubscriptionToken, Action<TPayload>, ThreadOption)>();

        /// <summary>
        /// keepSubscriberReferenceAlive is not read. Prism keeps a weak reference when it is false,
        /// so a collected subscriber stops receiving; here the subscription lasts until
        /// Unsubscribe.
        /// </summary>
        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread, bool keepSubscriberReferenceAlive = false)
        {
            var token = new SubscriptionToken();
            lock (_subscriptions)
                _subscriptions.Add((token, action, threadOption));
            return token;
        }

        public void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (_subscriptions)
                _subscriptions.RemoveAll(s => s.Action == subscriber);
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions)
                _subscriptions.RemoveAll(s => s.Token == token);
        }

        public void Publish(TPayload payload)
        {
            (SubscriptionToken Token, Action<TPayload> Action, ThreadOption Thread)[] subscriptions;
            lock (_subscriptions)
                subscriptions = _subscriptions.ToArray();
            foreach (var s in subscriptions)
            {
                var action = s.Action;
                if (s.Thread == ThreadOption.UIThread)
                    Device.BeginInvokeOnMainThread(() => action(payload));
                else if (s.Thread == ThreadOption.BackgroundThread)
                    Task.Run(() => action(payload));
                else
                    action(payload);
            }
        }
    }
}
