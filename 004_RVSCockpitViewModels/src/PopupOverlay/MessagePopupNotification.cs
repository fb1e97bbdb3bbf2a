/*
 * Describes one message popup: its title, the message with its info type, and how the OK and
 * Cancel buttons look. The two-argument constructor covers the common case of a visible OK button
 * labelled OK and a hidden Cancel button. The empty constructor leaves all four properties null
 * for object initializers.
 */
using Infrastructure.DialogServices;
using Infrastructure.Events;

namespace RVSCockpit.ViewModels.PopupOverlay
{
    /// <summary>
    /// This Model is used to trigger the pop-up notification service. This service will open up the a popup window 
    /// based on the details provided here
    /// </summary>
    public class MessagePopupNotification : IDialogNotification
    {
        //------------------------ Public  ------------------------

        public const string MessagePopupView = "MessagePopupView";

        public MessagePopupNotification()
        {
        }

        public MessagePopupNotification(InfoTypes notificationType, string message)
        {
            Message = new SetMessageEventArgs(notificationType, message);
            OKButton = ButtonInfo.OkButton("OK");
            // A new ButtonInfo starts with IsVisible false, so this Cancel button stays hidden.
            CancelButton = new ButtonInfo();
        }

        #region Public Properties

        public ButtonInfo OKButton { get; set; }
        public ButtonInfo CancelButton { get; set; }
        public SetMessageEventArgs Message { get; set; }
        public string Title { get; set; }
        #endregion
    }
}
