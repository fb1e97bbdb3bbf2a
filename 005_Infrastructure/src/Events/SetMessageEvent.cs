/*
 * A status line message for the user: its kind and its text.
 */
using Prism.Events;

namespace Infrastructure.Events
{
    public class SetMessageEvent : PubSubEvent<SetMessageEventArgs>
    {
    }

    public class SetMessageEventArgs
    {
        public SetMessageEventArgs(InfoTypes type, string message)
        {
            Type = type;
            Message = message;
        }

        /// <summary>
        /// doNotLog is stored inverted. The two-argument constructor leaves LogMessage at false, so
        /// only this constructor with doNotLog false turns logging on.
        /// </summary>
        public SetMessageEventArgs(InfoTypes type, string message, bool doNotLog)
            : this(type, message)
        {
            LogMessage = !doNotLog;
        }

        /// <summary>
        /// Type and Message stay settable after construction.
        /// </summary>
        public InfoTypes Type { get; set; }
        public string Message { get; set; }
        public bool LogMessage { get; set; }
    }
}
