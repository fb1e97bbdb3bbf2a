/*
 * Events the parts of the program send one another through the event aggregator: the program
 * ends, the user is shown, RVS is to start or has started or ended, a USB drive came or went, and
 * the settings page is shown.
 */
using Prism.Events;

namespace Infrastructure.Events
{
    public class ExitAppEvent : PubSubEvent<ExitAppEventArgs>
    {
    }

    public class ExitAppEventArgs
    {
        /// <summary>True when running work is to be cancelled.</summary>
        public bool Cancel { get; set; }
    }

    public class ShowUserEvent : PubSubEvent<ShowUserEventArgs>
    {
    }

    public class ShowUserEventArgs
    {
    }

    public class RVSStartRequestEvent : PubSubEvent<RVSStartRequestEventArgs>
    {
    }

    public class RVSStartRequestEventArgs
    {
    }

    public class Rvs15Event : PubSubEvent<Rvs15EventArgs>
    {
    }

    public class Rvs15EventArgs
    {
        public enum RvsEventEnum
        {
            Start,
            Exit
        }

        public Rvs15EventArgs(RvsEventEnum rvsEvent)
        {
            RvsEvent = rvsEvent;
        }

        public RvsEventEnum RvsEvent { get; }
    }

    public class USBDetectedEvent : PubSubEvent<USBDetectedEventArgs>
    {
    }

    public class USBDetectedEventArgs
    {
        public enum USBEventType
        {
            Inserted,
            Removed
        }

        public string DriveName { get; set; }
        public USBEventType EventType { get; set; }
    }

    public class NavigateSettingsEvent : PubSubEvent<NavigateSettingsEventArgs>
    {
    }

    public class NavigateSettingsEventArgs
    {
    }
}
