/*
 * Drives a modal password prompt. Activate loads the request's title and confirmation mode and
 * clears the inputs, and the OK or Cancel command then hands a PasswordPromptConfirmation to the
 * CloseWindow delegate. Every password change raises OkCommand's CanExecuteChanged. Its handler
 * reruns the validation and stores the outcome in IsOKEnabled and Message, not in the command's
 * own can-execute state. OK returns the typed password with CompletedState.OK; Cancel returns an
 * empty password with CompletedState.Canceled.
 */
namespace RVSCockpit.ViewModels.ModalDialogs
{
    using System;

    using Prism.Events;
    using Prism.Mvvm;

    using Infrastructure;
    using Infrastructure.DialogServices;
    using Infrastructure.Events;
    using Infrastructure.Constants;

    using RVSCockpit.DAL.Services;
    using RVSCockpit.Models;

    using SettingsService.Interfaces;
    using LogServices;

    /// <summary>
    /// Viewmodel für das Modal-Passwort-Dialogfenter um das Passwort zu setzen, bzw dann zu ändern oder zu löschen
    /// </summary>
    public class PasswordPromptViewmodel : BindableBase
    {
        ILogService log;
        IEventAggregator events;
        ISettingsManager settings;
        /// <summary>
        /// Defaults to a no-op, so the commands can call it safely; the window closes only after a
        /// caller assigns a real action.
        /// </summary>
        public Action<PasswordPromptConfirmation> CloseWindow = (PasswordPromptConfirmation arg) => { return; };

        /// <summary>
        /// Creates no services and no commands; the password setters cope with the null OkCommand
        /// through their null-conditional call.
        /// </summary>
        public PasswordPromptViewmodel() { }
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="_log"></param>
        /// <param name="_ev"></param>
        /// <param name="sett"></param>
        public PasswordPromptViewmodel(ILogService _log, IEventAggregator _ev, ISettingsManager sett)
        {
            log = _log;
            events = _ev;
            settings = sett;
            CancelCommand = new RelayCommand(CancelClick);
            OkCommand = new RelayCommand(OkButtonClick);
            // The command has no can-execute predicate, so its CanExecuteChanged event is used
            // only as a trigger for CanExecuteOK, which updates IsOKEnabled for the view.
            OkCommand.CanExecuteChanged += OkCommand_CanExecuteChanged;

            // Starts enabled, but when Activate clears Password the validation reruns and turns OK
            // off until the rules pass.
            IsOKEnabled = true;
        }

        private void OkCommand_CanExecuteChanged(object sender, EventArgs e)
        {
            CanExecuteOK();
        }

        /// <summary>
        /// Checks run in this order: an empty password fails with no message, fewer than 8
        /// characters fails with a tooltip warning, and when the confirmation is shown both fields
        /// must be equal. For example, 'abcdefgh' with Password2 'abcdefgx' passes the length
        /// check, then gives false if the confirmation is shown and true if it is hidden.
        /// </summary>
        protected bool CanExecuteOK()
        {
            bool b = false;
            // Reset first, so every early return leaves OK disabled and the message empty.
            IsOKEnabled = false;
            Message = new SetMessageEventArgs(InfoTypes.None, "");
            if (string.IsNullOrEmpty(Password))
            {
                return false;
            }
            if (Password.Length < ModelCommon.MinimumPasswordLength)
            {
                Message = new SetMessageEventArgs(InfoTypes.TooltipWarning, "Das Passwort muss mind 8 Zeichen lang sein.");
                log.Information(string.Format("Passwort Länge < {0}", ModelCommon.MinimumPasswordLength));
                return false;
            }
            // Reads the backing field, which holds the same value as ShowPasswordConfirmation.
            if (_ShowPasswordConfirmation)
            {
                b = (!string.IsNullOrEmpty(Password)) && (Password == Password2);
            }
            else
            {
                b = true;
            }

            IsOKEnabled = b;
            return b;
        }

        /// <summary>
        /// Steuert ob der OK-Button aktiv ist
        /// </summary>
        bool _IsOKEnabled;
        public bool IsOKEnabled { get => _IsOKEnabled; set => SetProperty(ref _IsOKEnabled, value); }

        private void OkButtonClick()
        {
            Message = new SetMessageEventArgs(InfoTypes.None, "");
            // The length rule is checked again because the command has no can-execute predicate.
            // Here the warning is published through the event aggregator instead of being set on
            // Message.
            if (Password.Length < ModelCommon.MinimumPasswordLength)
            {
                events.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.TooltipWarning, "Das Passwort muss mind 8 Zeichen lang sein."));
                return;
            }

            // Hands back the plain-text password together with the OK state.
            CloseWindow(new PasswordPromptConfirmation()
            {
                Password = Password,
                Result = CompletedState.OK
            });
        }

        /// <summary>
        /// Aktionen um alles aufzuräumen
        /// </summary>
        private void Cleanup()
        {
            // Clears both fields; each assignment reruns the validation through the setters.
            Password2 = "";
            Password = "";
        }

        bool _ShowPasswordConfirmation;
        /// <summary>
        /// Steuert ob ein 2. Eingabefeld und der Vergleich eingebaut werden soll
        /// </summary>
        public bool ShowPasswordConfirmation { get => _ShowPasswordConfirmation; set => SetProperty(ref _ShowPasswordConfirmation, value); }

        string _Password;
        public string Password
        {
            get => _Password;
            set
            {
                // Raising CanExecuteChanged after every change keeps IsOKEnabled and Message in
                // step with the input.
                SetProperty(ref _Password, value); OkCommand?.RaiseCanExecuteChanged();
            }
        }

        string _Password2;
        public string Password2
        {
            get => _Password2;
            set
            {
                SetProperty(ref _Password2, value);
                OkCommand?.RaiseCanExecuteChanged();
            }
        }

        private string _PasswordTitle;
        /// <summary>
        /// Titel des Passwort-Dialogfensters
        /// </summary>
        public string PasswordTitle { get => _PasswordTitle; set => SetProperty(ref _PasswordTitle, value); }

        private SetMessageEventArgs _Message;
        public SetMessageEventArgs Message { get => _Message; set => SetProperty(ref _Message, value); }

        public RelayCommand OkCommand { get; protected set; }
        public RelayCommand CancelCommand { get; protected set; }

        private void CancelClick()
        {
            // On cancel the password is an empty string, not null.
            CloseWindow(new PasswordPromptConfirmation()
            {
                Password = "",
                Result = CompletedState.Canceled
            });
        }

        // Aufruf vom DialogService um PasswortDialog anzuzeigen
        public void Activate(PasswordPromptNotification parm)
        {
            // Resets the prompt so it can be reused. Clearing Password also reruns the validation,
            // which disables OK before the message is explicitly emptied below.
            ShowPasswordConfirmation = parm.ShowPasswordConfirmation;
            PasswordTitle = parm.PasswordTitle;
            Password = "";
            Password2 = "";
            // nachrichtenanzeige
            Message = new SetMessageEventArgs(InfoTypes.None, "");
        }
    }

    /// <summary>
    /// Argumente die das Passwort-Dialogfenster benötigt um den Prompt zu laden
    /// </summary>
    public class PasswordPromptNotification : ModalDialogRequest
    {
        /// <summary>
        /// Activate copies this flag and the title into the view model.
        /// </summary>
        public bool ShowPasswordConfirmation { get; set; }
        public string PasswordTitle { get; set; }
    }

    /// <summary>
    /// Nachricht die das Passwort-Fenster zurückgibt: 
    /// </summary>
    public class PasswordPromptConfirmation : ModalDialogResult
    {
        /// <summary>
        /// Holds the entered text after OK and an empty string after Cancel.
        /// </summary>
        public string Password { get; set; }
    }
}
