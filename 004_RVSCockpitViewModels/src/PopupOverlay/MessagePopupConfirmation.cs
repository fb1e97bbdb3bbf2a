/*
 * Carries the user's choice when a popup closes, as a Confirmed flag plus the button that was
 * clicked. It also describes a popup button by its visibility and label.
 */
using Infrastructure.DialogServices;

namespace RVSCockpit.ViewModels.PopupOverlay
{
    public class MessagePopupConfirmation : IDialogConfirmation
    {
        public MessagePopupConfirmation()
        {
        }

        #region IConfirmation Implementation

        public bool Confirmed { get; set; }
        public Buttons ButtonClicked { get; set; }

        #endregion
    }

    public class ButtonInfo
    {
        /// <summary>
        /// Buttons start hidden, so a popup shows only the buttons a caller explicitly makes
        /// visible.
        /// </summary>
        public ButtonInfo()
        {
            IsVisible = false;
        }
        /// <summary>
        /// Factory for a visible button. The label defaults to OK when no argument is given.
        /// </summary>
        public static ButtonInfo OkButton(string label = "OK")
        {
            return new ButtonInfo { IsVisible = true, Label=label };
        }
        public bool IsVisible { get; set; }
        public string Label { get; set; }
    }

}
