// Stand-in for Prism.Events (Prism 7): plain stand-in, a publish/subscribe hub of typed events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        // The context of the thread that made the aggregator (the UI thread in an application).
        private readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType { SynchronizationContext = _synchronizationContext };
                    _events[typeof(TEventType)] = existing;
                }

                return (TEventType)existing;
            }
        }
    }

    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread,
    }

    public sealed class SubscriptionToken
    {
    }

    public abstract class EventBase
    {
        public SynchronizationContext SynchronizationContext { get; set; }

        private protected readonly List<Tuple<SubscriptionToken, ThreadOption, Delegate>> Subscriptions
            = new List<Tuple<SubscriptionToken, ThreadOption, Delegate>>();

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (Subscriptions)
            {
                Subscriptions.RemoveAll(s => s.Item1 == token);
            }
        }

        private protected SubscriptionToken SubscribeCore(Delegate action, ThreadOption threadOption)
        {
            var token = new SubscriptionToken();
            lock (Subscriptions)
            {
                // The subscription keeps a strong reference to the delegate; Prism's default
                // subscription holds only a weak one, so its subscribers can be collected.
                Subscriptions.Add(Tuple.Create(token, threadOption, action));
            }

            return token;
        }

        private protected void PublishCore(Action<Delegate> invoke)
        {
            List<Tuple<SubscriptionToken, ThreadOption, Delegate>> subscriptions;
            lock (Subscriptions)
            {
                subscriptions = Subscriptions.ToList();
            }

            foreach (var subscription in subscriptions)
            {
                var action = subscription.Item3;
                switch (subscription.Item2)
                {
                    // With no synchronization context, a UIThread subscriber runs on the
                    // publishing thread; Prism throws InvalidOperationException at Subscribe
                    // instead.
                    case ThreadOption.UIThread when SynchronizationContext != null:
                        SynchronizationContext.Post(_ => invoke(action), null);
                        break;
                    case ThreadOption.BackgroundThread:
                        Task.Run(() => invoke(action));
                        break;
                    default:
                        invoke(action);
                        break;
                }
            }
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            return Subscribe(action, ThreadOption.PublisherThread);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption)
        {
            return SubscribeCore(action ?? throw new ArgumentNullException(nameof(action)), threadOption);
        }

        public void Unsubscribe(Action<TPayload> action)
        {
            lock (Subscriptions)
            {
                Subscriptions.RemoveAll(s => Equals(s.Item3, action));
            }
        }

        public void Publish(TPayload payload)
        {
            PublishCore(action => ((Action<TPayload>)action)(payload));
        }
    }
}
