/*
 * Collects what an export needs (a target file, a comment and an encryption password entered
 * twice) and returns it as an ExportDialogResult through the CloseWindow delegate. Assigning
 * RVSInstance fills both password fields from the instance's stored credential and sets
 * SavePassword. The file command opens a save dialog preset to a name built from the system name;
 * declining that dialog closes the whole export dialog as Failed. Each input setter raises
 * OkCommand's CanExecuteChanged, whose handler reruns CanExecuteOkCommand to update
 * IsOkButtonEnabled and Message. Both constructors call SetupCommands before any password is
 * assigned.
 */
namespace RVSCockpit.ViewModels.LaunchRVS
{
    using Destructurama.Attributed;
    using Infrastructure.Constants;
    using Infrastructure.DialogServices;
    using Infrastructure.Events;
    using Infrastructure.FrameworkDialogs;
    using Infrastructure.Services;
    using LogServices;
    using RVSCockpit.DAL.Services;
    using RVSCockpit.ViewModels.ModalDialogs;
    using RVSCockpit.Models;
    using RVSCockpit.Models.ExportImport;
    using SettingsService.Interfaces;
    using System;
    using System.IO;

    /// <summary>
    /// Viewmodel für den Dialog der die Daten für den Export abfragt
    /// </summary>
    public class ExportDialogViewmodel : ExportImportDialogBase, IModalDialogViewmodel<ExportDialogResult>
    {
        /// <summary>
        /// No-op by default; the dialog closes only after a caller assigns an action.
        /// </summary>
        public Action<ExportDialogResult> CloseWindow { get; set; } = (ExportDialogResult arg) => { return; };
        public ExportDialogViewmodel()
        {
            SetupCommands();
        }
        public ExportDialogViewmodel(ILogService _log, ISettingsManager sett, ISaveFileDialog _saveDialog, IOpenFileDialog _openDialog, IDialogService _dlg, IRegistryService _reg) : base(_log, sett, _saveDialog, _openDialog, _dlg, _reg)
        {
            IsCommentEnabled = true;
            SetupCommands();
            Title =  "RVS Datenbanken weitergeben";
            OkButtonText = "Weitergeben";
            Password = "";
            Password2 = "";
            RevealPassword = RevealPasswordEnum.Hidden;
            check2ndPassword = true;
            _SavePassword = false;
            FileSelectCommand.RaiseCanExecuteChanged();
        }

        string _Comment;
        /// <summary>
        /// This setter and the password setters call _OkCommand directly, so SetupCommands must run
        /// before any assignment.
        /// </summary>
        public string Comment { get => _Comment; set { SetProperty(ref _Comment, value); _OkCommand.RaiseCanExecuteChanged(); } }

        string _Password;
        /// <summary>Feld für das zu verschlüsselnde Passwort</summary>
        public string Password { get => _Password; set { SetProperty(ref _Password, value); _OkCommand.RaiseCanExecuteChanged(); } }

        string _Password2;
        /// <summary>Feld für die Kontrolleingabe des zu verschlüsselnden Passworts</summary>
        public string Password2 { get => _Password2; set { SetProperty(ref _Password2, value); _OkCommand.RaiseCanExecuteChanged(); } }

        RVSInstanceViewmodel _RVSInstance;
        public RVSInstanceViewmodel RVSInstance
        {
            get => _RVSInstance;
            set
            {
                // The value must be non-null, because the credential lookup runs on every
                // assignment. If no credential is stored, the fields and SavePassword keep their
                // current values.
                _RVSInstance = value;
                // Passwort aus dem Credential-Manager holen
                var passwd = _RVSInstance.GetRVSInstance().GetCredential();

                if (passwd != null)
                {
                    // Both fields get the stored password, so the match check passes without
                    // retyping.
                    Password = passwd.Password;
                    Password2 = passwd.Password;
                    SavePassword = true;
                }
            }
        }

        protected string GetFn()
        {
            // Spaces become hyphens. For example, the system name 'Main Server' gives
            // 'RVS-Main-Server.fmExport'.
            return "RVS-" + RVSInstance.SystemName.Replace(' ', '-') + ".fmExport";
        }

        #region FileSelect
        // Öffnet einen Dialog zur Auswahl der Export-Datei
        private void FileSelectClick()
        {
            string dir = "";
            dir = PathToExportedRvs;
            saveDlg.DefaultExt = "fmExport";
            saveDlg.Filter = "RVS Datenbank-Export(*.fmExport)|*.fmExport";
            // The dialog opens in the folder of the currently chosen export path.
            saveDlg.InitialDirectory = Path.GetDirectoryName(dir);
            saveDlg.FileName = GetFn();
            var res = dlg.ShowSaveFileDialog(saveDlg);
            // Declining the file selection ends the whole export dialog with Failed, not only the
            // file dialog.
            if (res == false)
            {
                CloseWindow(new ExportDialogResult
                {
                    Result = CompletedState.Failed
                });

                return;
            }
            // Only a confirmed selection replaces the path; the OK state is then re-evaluated.
            PathToExportedRvs = saveDlg.FileName;
            log?.Information($"Exportieren nach " + PathToExportedRvs);
            OkCommand.RaiseCanExecuteChanged();
        }
        #endregion FileSelect

        private bool _SavePassword;
        public bool SavePassword
        {
            get => _SavePassword;
            set
            {
                SetProperty(ref _SavePassword, value);
                // SavePassword plays no part in CanExecuteOkCommand; raising the event only
                // refreshes the OK state.
                OkCommand.RaiseCanExecuteChanged();
            }
        }

        // Gibt an ob für die RVS-Instanz bereits ein Passwort gespeichert ist
        internal bool _IsPasswordSaved;
        public bool IsPasswordSaved
        {
            get
            {
                // In design mode the field set by the design subclass is returned. Otherwise the
                // instance is queried on every read, which needs RVSInstance to be set.
                if (CommonConstants.IsDesignMode)
                {
                    return _IsPasswordSaved;
                }
                return RVSInstance.GetRVSInstance().HasCredentialsSaved();
            }
        }
        /// <summary>
        /// Builds all four commands; calling it again replaces the earlier instances together with
        /// their handlers. The OK and file-select commands have no can-execute predicate, so their
        /// CanExecuteChanged events only trigger state updates.
        /// </summary>
        internal void SetupCommands()
        {
            _FileSelectCommand = new RelayCommand(FileSelectClick);
            _FileSelectCommand.CanExecuteChanged += FileSelectCommand_CanExecuteChanged;

            _OkCommand = new RelayCommand(OkCommandClick);
            _OkCommand.CanExecuteChanged += _OkCommand_CanExecuteChanged;

            _RevealPasswordCommand = new RelayCommand(_RevealPasswordClick);

            // Cancel returns only the state: the text fields stay null and SavePassword stays
            // false.
            CancelCommand = new RelayCommand(() =>
            {
                CloseWindow(new ExportDialogResult
                {
                    Result = CompletedState.Canceled
                });
            });
        }

        private void _RevealPasswordClick()
        {
            RevealPasswordClick();
            OkCommand.RaiseCanExecuteChanged();
        }

        // Aufgerufen wenn Ok gedrückt wird; gibt die eingegebenen Daten an den Aufrufer zurück
        private void OkCommandClick()
        {
            // Reading IsPasswordSaved here queries the instance unless design mode is active.
            log.Debug("IsPasswordSaved={IsPasswordSaved}, SavePassword={SavePassword}", IsPasswordSaved, SavePassword);
            var erg = new ExportDialogResult()
            {
                Result = CompletedState.OK,
                Comment = Comment,
                DestinationFileName = PathToExportedRvs,
                Password = Password,
                SavePassword = SavePassword,
            };
            // The @ operator destructures the result, and the NotLogged attribute leaves Password
            // out of the entry.
            log.Information("{@ExportDialogResult}", erg);
            CloseWindow(erg);
        }

        /// <summary>
        /// Wird gebraucht um den Status des OK-Buttons zu kontrollieren
        /// </summary>
        /// <returns></returns>
        private bool CanExecuteOkCommand()
        {
            // The rules run in order: a target path is required, then a comment, then a non-empty
            // password, then CheckPwd on both fields. Only the comment rule sets a message, and no
            // branch clears Message. For example, with a path and password set but an empty
            // comment, the result is false with the comment warning.
            log?.Debug("Comment='" + Comment + "'");
            log?.Debug("PathToExportedRvs='" + PathToExportedRvs + "'");
            // Disabled first, so every early return leaves the OK button off.
            IsOkButtonEnabled = false;
            if (string.IsNullOrEmpty(PathToExportedRvs))
            {
                return false;
            }
            if(string.IsNullOrEmpty(Comment))
            {
                Message = new SetMessageEventArgs(InfoTypes.TooltipWarning, "Bitte einen Kommentar für die Weitergabe angeben");
                return false;
            }
            if (string.IsNullOrEmpty(Password))
            {
                return false;
            }
            bool erg = CheckPwd(Password,Password2);
            log?.Debug("Password/Password2 Check={Erg}", erg);
            // Only CheckPwd's result can turn the button on.
            IsOkButtonEnabled = erg;
            return erg;
        }

        // Überwachung des OK-Buttons
        internal void _OkCommand_CanExecuteChanged(object sender, EventArgs e)
        {
            // The return value is discarded; only the changes to IsOkButtonEnabled and Message
            // matter.
            CanExecuteOkCommand();
        }
    }
}
