// Stand-in for Prism's event aggregator (Prism.Events), written for this project. Publishing is
// synchronous on the publishing thread; subscribers are held strongly until their token is
// disposed. Touches no WPF type.
namespace Prism.Events;

public interface IEventAggregator
{
    TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
}

public class EventAggregator : IEventAggregator
{
    private readonly Dictionary<Type, EventBase> _events = new();

    /// <summary>The one event of that type in this aggregator.</summary>
    public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
    {
        lock (_events)
        {
            if (!_events.TryGetValue(typeof(TEventType), out var found))
            {
                found = new TEventType();
                _events.Add(typeof(TEventType), found);
            }
            return (TEventType)found;
        }
    }
}

public abstract class EventBase
{
    private readonly List<(SubscriptionToken Token, Delegate Action)> _subscriptions = new();

    protected SubscriptionToken InternalSubscribe(Delegate action)
    {
        var token = new SubscriptionToken(Unsubscribe);
        lock (_subscriptions) _subscriptions.Add((token, action));
        return token;
    }

    /// <summary>The subscribed actions as they are now, in subscription order.</summary>
    protected Delegate[] Subscribers()
    {
        lock (_subscriptions) return _subscriptions.Select(s => s.Action).ToArray();
    }

    public void Unsubscribe(SubscriptionToken token)
    {
        lock (_subscriptions) _subscriptions.RemoveAll(s => s.Token == token);
    }

    /// <summary>Ends the first subscription of that action, if there is one.</summary>
    protected void InternalUnsubscribe(Delegate action)
    {
        lock (_subscriptions)
        {
            var index = _subscriptions.FindIndex(s => s.Action.Equals(action));
            if (index >= 0) _subscriptions.RemoveAt(index);
        }
    }
}

/// <summary>Disposing it ends the subscription.</summary>
public sealed class SubscriptionToken : IDisposable
{
    private Action<SubscriptionToken>? _unsubscribe;

    internal SubscriptionToken(Action<SubscriptionToken> unsubscribe) => _unsubscribe = unsubscribe;

    public void Dispose()
    {
        Interlocked.Exchange(ref _unsubscribe, null)?.Invoke(this);
    }
}

public class PubSubEvent : EventBase
{
    public SubscriptionToken Subscribe(Action action) => InternalSubscribe(action);

    public void Publish()
    {
        foreach (Action action in Subscribers()) action();
    }
}

public class PubSubEvent<TPayload> : EventBase
{
    public SubscriptionToken Subscribe(Action<TPayload> action) => InternalSubscribe(action);

    /// <summary>Subscribers are always held strongly here, so the flag changes nothing.</summary>
    public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive) => InternalSubscribe(action);

    public void Unsubscribe(Action<TPayload> subscriber) => InternalUnsubscribe(subscriber);

    public void Publish(TPayload payload)
    {
        foreach (Action<TPayload> action in Subscribers()) action(payload);
    }
}
