/*
 * Holds the state shared by the export and import dialogs: the injected services, the bound texts
 * and switches, the password check and the show-in-clear toggle. CheckPwd and RevealPasswordClick
 * are linked through check2ndPassword. CheckPwd reports each outcome by replacing Message, whose
 * setter also logs any message that is not Ok. The parameterless constructor gives no-op commands
 * and no services; the service constructor creates no commands, so a derived class must assign
 * OkCommand and FileSelectCommand before anything raises their events.
 */
using Infrastructure.DialogServices;
using Infrastructure.Events;
using Infrastructure.FrameworkDialogs;
using LogServices;
using Prism.Mvvm;
using RVSCockpit.Models;

namespace RVSCockpit.ViewModels.LaunchRVS
{
    using RVSCockpit.ViewModels.Properties;
    using SettingsService.Interfaces;
    using System;

    /// <summary>
    /// Basisklasse für den Imprt- und den Export-Dialog
    /// </summary>
    public class ExportImportDialogBase : BindableBase
    {
        /// <summary>
        /// The services are set only by the service constructor and stay null after the
        /// parameterless one.
        /// </summary>
        internal ILogService log;
        internal ISettingsManager settings;
        internal ISaveFileDialog saveDlg;
        internal IOpenFileDialog openDlg;
        internal IDialogService dlg;
        internal IRegistryService registry;

        #region ctor
        public ExportImportDialogBase()
        {
             // Placeholders, so that bindings find non-null commands when no services are present.
             _FileSelectCommand = new RelayCommand(() => { });

             _OkCommand = new RelayCommand(() => {  });

            // cancel button
            CancelCommand = new RelayCommand(() => { });
        }

        public ExportImportDialogBase(ILogService _log, ISettingsManager sett, ISaveFileDialog _saveDialog, IOpenFileDialog _openDialog, IDialogService _dlg, IRegistryService _reg)
        {
            log = _log;
            settings = sett;
            saveDlg = _saveDialog;
            openDlg = _openDialog;
            dlg = _dlg;
            registry = _reg;
        }
        #endregion ctor


        /// <summary>
        /// When true, CheckPwd also requires Password2 to be non-empty and equal to Password;
        /// RevealPasswordClick turns this off while the password is shown in clear.
        /// </summary>
        protected bool check2ndPassword = true;

        /// <summary>
        /// Returns true only for a password of at least 8 characters and, when check2ndPassword is
        /// set, a matching repetition. Example: "abcdefg" fails on length, and "abcdefgh" with
        /// "abcdefgX" fails with the mismatch error.
        /// </summary>
        internal bool CheckPwd(string Password, string Password2)
        {
            // Resetting to an empty Ok message first clears an earlier hint once the password
            // becomes valid.
            Message = new SetMessageEventArgs(InfoTypes.Ok, "");
            if (Password.Length < ModelCommon.MinimumPasswordLength)
            {
                Message = new SetMessageEventArgs(InfoTypes.Info, "Bitte das Passwort eingeben.(mind. 8 Zeichen)");
                log?.Information(LogItem.Create("{@SetMessageEventArgs}", Message));
                return false;
            }

            if (check2ndPassword)
            {
                if (string.IsNullOrEmpty(Password2))
                {
                    Message = new SetMessageEventArgs(InfoTypes.Info, "Bitte das Passwort für die Verschlüsselung wiederholen.");
                    log?.Information(LogItem.Create("{@SetMessageEventArgs}", Message));
                    return false;
                }
                if (Password != Password2)
                {
                    Message = new SetMessageEventArgs(InfoTypes.Error, Properties.Resources.MsgPasswordMismatch);
                    log?.Error(LogItem.Create("{@SetMessageEventArgs}", Message));
                    return false;
                }
            }
            log?.Information(LogItem.Create($"Password akzeptiert"));
            return true;
        }

        #region Properties

        private string _OkButtonText;
        /// <summary>
        /// Beschriftung des Knopfs zur Weitergabe/Übernahme.
        /// </summary>
        public string OkButtonText { get { return _OkButtonText; } set { SetProperty(ref _OkButtonText, value); } }

        /// <summary>
        /// Title has no change notification, so it must be set before the view reads it.
        /// </summary>
        private string _Title;
        /// <summary>
        /// Der Titel, der in der Kopfzeile angeziegt wird.
        /// </summary>
        public string Title { get { return _Title; } set { _Title = value; } }

        private string _WeitergabeUebernahme;
        /// <summary>
        /// Ein Text, den der Benutzer nicht selbst eingibt
        /// </summary>
        public string WeitergabeUebernahme { get { return _WeitergabeUebernahme; } set { SetProperty(ref _WeitergabeUebernahme, value); } }

        private RevealPasswordEnum _RevealPassword;
        /// <summary>
        /// Schalter für die Klartext-Anzeige des Passworts.
        /// </summary>
        public RevealPasswordEnum RevealPassword
        {
            get => _RevealPassword;
            set => SetProperty(ref _RevealPassword, value);
        }
        
        private string _PathToExportedRvs;
        /// <summary>
        /// Pfad zum Exportfile (in der Regel einem zip-File)
        /// </summary>
        public string PathToExportedRvs
        {
            get => _PathToExportedRvs;
            set => SetProperty(ref _PathToExportedRvs, value);
        }

        private bool _IsOkButtonEnabled;
        /// <summary>
        /// Darf der Button für Weitergabe/Übernahme verwendet werden?
        /// Der Button ist erst verwendbar, wenn ein gültiges Passwort eingegeben wurde
        /// und der Dateiname nicht leer ist.
        /// </summary>
        public bool IsOkButtonEnabled { get { return _IsOkButtonEnabled; } set { SetProperty(ref _IsOkButtonEnabled, value); } }

        private bool _IsFileSelectEnabled;
        /// <summary>
        /// Darf der Button zur Dateiauswahl verwendet werden?
        /// </summary>
        public bool IsFileSelectEnabled { get { return _IsFileSelectEnabled; } set { SetProperty(ref _IsFileSelectEnabled, value); } }

        private bool _IsCommentEnabled;
        /// <summary>
        /// Schalter für die Comment-Textarea
        /// </summary>
        public bool IsCommentEnabled { get { return _IsCommentEnabled; } set { SetProperty(ref _IsCommentEnabled, value); } }

        private SetMessageEventArgs _Message;
        /// <summary>
        /// Ganz oben in der Anzeige steht eine Nachricht für den Benutzer wie "Bitte Passwort angeben", oder "Passwort falsch"
        /// </summary>
        public SetMessageEventArgs Message
        {
            // Never returns null; before anything has been set, an empty Ok message is handed out.
            get => _Message == null ? new SetMessageEventArgs(InfoTypes.Ok, "") : _Message;
            set
            {
                SetProperty(ref _Message, value);
                // Every non-Ok message, including Info hints, is logged at error level.
                if (_Message.Type != InfoTypes.Ok) log?.Error(LogItem.Create("{@SetMessageEventArgs}", _Message));
            }
        }

        #endregion Properties

        #region Weitere Commands

        /// <summary>
        /// Click auf Knöpfchen, um das Passwort im Klartext anzuzeigen, bzw. umgekehrt
        /// </summary>
        internal RelayCommand _RevealPasswordCommand;
        /// <summary>
        /// Created lazily, so a derived class can place its own command in _RevealPasswordCommand
        /// first.
        /// </summary>
        public RelayCommand RevealPasswordCommand { get { _RevealPasswordCommand = _RevealPasswordCommand ?? new RelayCommand(RevealPasswordClick); return _RevealPasswordCommand; } }
        internal void RevealPasswordClick()
        {
            RevealPassword = RevealPassword == RevealPasswordEnum.Masked ? RevealPasswordEnum.ShowInClear : RevealPasswordEnum.Masked;
            // While the password is shown in clear, only the first field is checked; when masked,
            // the repetition is required again.
            if (RevealPassword == RevealPasswordEnum.ShowInClear)
                check2ndPassword = false;
            else
                check2ndPassword = true;

            log?.Debug(LogItem.Create($"RevealPassword={RevealPassword}"));
        }

        /// <summary>
        /// Der Command, wenn der OK-Button gedrückt wird
        /// </summary>
        internal RelayCommand _OkCommand;
        public RelayCommand OkCommand { get => _OkCommand; set => _OkCommand = value; }

        internal RelayCommand _FileSelectCommand;
        /// <summary>
        /// Der Command, wenn der Dateiauswahlknopf gedrückt wird.
        /// </summary>
        public RelayCommand FileSelectCommand { get => _FileSelectCommand; internal set => _FileSelectCommand = value; }
        /// <summary>
        /// Any CanExecuteChanged of FileSelectCommand enables the file selection button.
        /// </summary>
        internal virtual void FileSelectCommand_CanExecuteChanged(object sender, EventArgs e)
        {
            IsFileSelectEnabled = true;
            log.Debug(LogItem.Create($"IsFileSelectEnabled={IsFileSelectEnabled}"));
        }
        /// <summary>
        /// Der Command, wenn der Cancel-Knopf gedrückt wird.
        /// </summary>
        public RelayCommand CancelCommand { get; internal set; }
        #endregion

    }

}
