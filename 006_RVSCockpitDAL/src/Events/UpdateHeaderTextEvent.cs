/*
 * Prism events for a change of internet status, carrying whether the connection is active, and for
 * updating the header text.
 */
using Prism.Events;

namespace RVSCockpit.DAL.Events
{
    public class InternetStatusChangedEvent : PubSubEvent<InternetStatusChangedEventArgs> { }

    public class InternetStatusChangedEventArgs
    {
        public InternetStatusChangedEventArgs(bool isActive)
        {
            IsActive = isActive;
        }
        public bool IsActive { get; private set; }
    }

    public class UpdateHeaderTextEvent : PubSubEvent<UpdateHeaderTextEventArgs> { }
}
