/*
 * Gives static access to Prism's event aggregator and defines three events, each with a static
 * Publish that sends a new instance through a PubSubEvent of its own type. Subscribers listen by
 * event class; only the channel-colour event carries data, the device it concerns.
 */
using Prism.Events;
using Prism.Ioc;

namespace DigitalMicrophoneManager.Models
{
    public static class DmmPubSubEvent
    {
        /// <summary>
        /// Resolved from the container on every access, not cached.
        /// </summary>
        public static IEventAggregator EventAggregator => ContainerLocator.Container.Resolve<IEventAggregator>();
    }

    public class DmmAudioChColorRefreshEvent
    {
        public ZALNENIXDeviceDataModel Device { get; }

        public DmmAudioChColorRefreshEvent(ZALNENIXDeviceDataModel device)
        {
            Device = device;
        }

        public static void Publish(ZALNENIXDeviceDataModel device)
        {
            // The null-conditional skips publishing when the aggregator resolves to null.
            DmmPubSubEvent.EventAggregator?.GetEvent<PubSubEvent<DmmAudioChColorRefreshEvent>>().Publish(new DmmAudioChColorRefreshEvent(device));
        }
    }

    public class DmmDeviceStateChangedEvent
    {
        public static void Publish()
        {
            DmmPubSubEvent.EventAggregator?.GetEvent<PubSubEvent<DmmDeviceStateChangedEvent>>().Publish(new DmmDeviceStateChangedEvent());
        }
    }

    public class DmmMiniMapUpdateEvent
    {
        public static void Publish()
        {
            DmmPubSubEvent.EventAggregator?.GetEvent<PubSubEvent<DmmMiniMapUpdateEvent>>().Publish(new DmmMiniMapUpdateEvent());
        }
    }
}
