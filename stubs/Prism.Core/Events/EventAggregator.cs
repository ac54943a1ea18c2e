/*
 * Stand-in for Prism's events: one instance of each event type per aggregator, whose subscribers
 * run on the publishing thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly ConcurrentDictionary<Type, EventBase> _events = new ConcurrentDictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            return (TEventType)_events.GetOrAdd(typeof(TEventType), _ => new TEventType());
        }
    }

    public abstract class EventBase
    {
        private readonly List<Delegate> _subscribers = new List<Delegate>();

        protected void InternalSubscribe(Delegate action)
        {
            lock (_subscribers)
            {
                _subscribers.Add(action);
            }
        }

        protected void InternalPublish(params object[] arguments)
        {
            Delegate[] subscribers;
            lock (_subscribers)
            {
                subscribers = _subscribers.ToArray();
            }
            foreach (var subscriber in subscribers)
            {
                subscriber.DynamicInvoke(arguments);
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        public void Subscribe(Action action) => InternalSubscribe(action);

        public void Publish() => InternalPublish();
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action) => InternalSubscribe(action);

        public void Publish(TPayload payload) => InternalPublish(payload);
    }
}
