/*
 * Drives a message popup window. The dialog host passes a MessagePopupNotification in through
 * OnActivate, and the view binds to PopupMessage. The OK and Cancel commands hand a
 * MessagePopupConfirmation back through FinishDialog. The host must assign FinishDialog before
 * either button is pressed, because both handlers call it directly.
 */
using Infrastructure.DialogServices;
using LogServices;
using Prism.Mvvm;
using System;
using System.Runtime.CompilerServices;

namespace RVSCockpit.ViewModels.PopupOverlay
{
    public class MessagePopupViewmodel : BindableBase, IDialogAware
    {
        private readonly ILogService log;
        /// <summary>
        /// Creates no commands and no OnActivate handler, and log stays null. The design subclass
        /// builds on this constructor.
        /// </summary>
        public MessagePopupViewmodel()
        {
        }
        public MessagePopupViewmodel(ILogService _log)
        {
            log = _log;
            CancelCommand = new RelayCommand(() => OnCancelClick());
            OKCommand = new RelayCommand(() => OnOKClicked());
            // The parameter is cast to MessagePopupNotification, so any other type throws
            // InvalidCastException. A null parameter passes the cast, and then the log call
            // receives a null PopupMessage.
            OnActivate = (parm) =>
            {
                PopupMessage = (MessagePopupNotification)parm;
                log.Information(LogItem.Create("{@MessagePopupNotification}", PopupMessage));
            };
        }

        private MessagePopupNotification _Message;
        public MessagePopupNotification PopupMessage
        {
            get { return _Message; }
            set { SetProperty(ref _Message, value); }
        }

        public RelayCommand CancelCommand { get; private set; }
        public RelayCommand OKCommand { get; private set; }

        #region IDialogAware Implementation (s.a. RZ28)

        public Action<object> FinishDialog { get; set; }
        public Action<object> OnActivate { get; set; }

        private  void OnOKClicked()
        {
            // OK reports Buttons.Ok with Confirmed true. Cancel below reports Buttons.Cancel with
            // Confirmed false.
            FinishDialog(new MessagePopupConfirmation()
            {
                ButtonClicked = Buttons.Ok,
                Confirmed = true
            });
        }
        private void OnCancelClick()
        {
            FinishDialog(new MessagePopupConfirmation()
            {
                ButtonClicked = Buttons.Cancel,
                Confirmed = false
            });
            return;
        }

        #endregion
    }
}
