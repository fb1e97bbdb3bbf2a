/*
 * Drives the import dialog: the user picks an .fmExport ZIP archive, its comment is read without a
 * password, and the OK button stays disabled until a path is set and the password passes CheckPwd.
 * Every property setter raises OkCommand's CanExecuteChanged, and the handler for that event
 * recomputes IsOkButtonEnabled, so the commands must exist before any setter runs. On OK the
 * encrypted ExportId.xml entry is extracted with the entered password. Its target and source GUIDs
 * are then checked against this installation before the window is closed with a Completed result.
 * A design-time subclass fills in sample values.
 */
using Ionic.Zip;
using System;
using System.IO;
using System.Windows;

namespace RVSCockpit.ViewModels.LaunchRVS
{
    using RVSCockpit.DAL.Services;
    using RVSCockpit.Models.ExportImport;
    using RVSCockpit.ViewModels.ModalDialogs;
    using Infrastructure.FrameworkDialogs;
    using RVSCockpit.ViewModels.Properties;
    using Infrastructure.DialogServices;
    using LogServices;
    using SettingsService.Interfaces;
    using Infrastructure.DialogServices.MessageBox;
    using Infrastructure.Events;
    using Infrastructure.FileServices;
    using Infrastructure.Constants;

    /// <summary>
    /// Ansicht-Viewmodel-Datenbindungsschicht für den Import-Dialog
    /// </summary>
    public class ImportDialogViewmodel : ExportImportDialogBase, IModalDialogViewmodel<ImportDialogResult>
    {

        private string _Comment;
        private string _Password;
        private string _Password2;
        private RVSInstanceViewmodel _RVSInstance;
        private bool _SavePassword;
        /// <summary>
        /// Read by IsPasswordSaved only in design mode; at run time the credential store is asked
        /// instead.
        /// </summary>
        internal bool _IsPasswordSaved;

        /// <summary>
        /// The opener sets this to close the window with the given result; the default does
        /// nothing, so calls made before it is set are harmless.
        /// </summary>
        public Action<ImportDialogResult> CloseWindow { get; set; } = arg => { };

        #region ctor
        /// <summary>
        /// Used by the design-time subclass: the base parameterless constructor supplies no-op
        /// commands and sets no services.
        /// </summary>
        public ImportDialogViewmodel()
        { }

        public ImportDialogViewmodel(ILogService _log, ISettingsManager sett, ISaveFileDialog _saveDialog, IOpenFileDialog _openDialog, IDialogService _dlg, IRegistryService _reg) : base(_log, sett, _saveDialog, _openDialog, _dlg, _reg)
        {
            IsCommentEnabled = true;
            // Must run before Password and Password2 are set below, because their setters call
            // OkCommand.RaiseCanExecuteChanged and the service base constructor leaves OkCommand
            // null.
            SetupCommands();
            Title = "RVS Datenbanken übernehmen";
            OkButtonText = "Übernehmen";
            // PathToExportedRvs is still unset, so the OK handler returns early and the button
            // starts disabled.
            Password = "";
            Password2 = "";
            // Import asks for the password once, so CheckPwd skips the repetition check.
            check2ndPassword = false;

            IsCommentEnabled = false;
            _IsPasswordSaved = false;

            // Fires FileSelectCommand_CanExecuteChanged, which was wired in SetupCommands and
            // enables the file selection button.
            FileSelectCommand.RaiseCanExecuteChanged();
            
            // Replaces the command built in SetupCommands; toggling through it leaves
            // check2ndPassword false whether the password is masked or shown.
            _RevealPasswordCommand = new RelayCommand(() => { RevealPassword = RevealPassword == RevealPasswordEnum.Masked ? RevealPasswordEnum.ShowInClear : RevealPasswordEnum.Masked; check2ndPassword = false; });

            // OkCommandClick requires the archive's ExportSourceGuid to equal this value: the
            // current database owner on an HO installation, otherwise the GUID from
            // settings.Reych.
            if (registry.InstallationType == InstallationTypeEnum.HO)
            {
                ExpectedSourceGuid = settings.CurrentDbOwnerGuid;
            }
            else
            {
                ExpectedSourceGuid = settings.Reych.ReychsGuid;
            }
        }

        internal void SetupCommands()
        {
            _FileSelectCommand = new RelayCommand(FileSelectClick); FileSelectCommand.CanExecuteChanged += FileSelectCommand_CanExecuteChanged;

            _OkCommand = new RelayCommand(OkCommandClick);
            // This handler, not CanExecute, sets IsOkButtonEnabled each time the command raises
            // CanExecuteChanged.
            OkCommand.CanExecuteChanged += _OkCommand_CanExecuteChanged;

            _RevealPasswordCommand
                = new RelayCommand(_RevealPasswordClick);

            // cancel button
            CancelCommand = new RelayCommand(() => CloseWindow(new ImportDialogResult { Result = CompletedState.Closed }));
        }

        /// <summary>
        /// The base method also turns the repetition check back on when masking, so the OK button
        /// is re-evaluated afterwards.
        /// </summary>
        private void _RevealPasswordClick()
        {
            RevealPasswordClick();

            OkCommand.RaiseCanExecuteChanged();
        }

        #endregion ctor

        #region Variables


        #endregion Variables

        #region Properties for Binding

        private Guid ExpectedTargetGuid { get; set; }
        private Guid ExpectedSourceGuid { get; set; }

        /// <summary>
        /// Comment-Feld im ZIP-Archiv
        /// </summary>
        public string Comment
        {
            get => _Comment;
            set
            {
                SetProperty(ref _Comment, value);
                OkCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Das Passwort für den Import, eingegeben
        /// </summary>
        public string Password
        {
            get => _Password;
            set
            {
                SetProperty(ref _Password, value);
                OkCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Das Passwort für den Import, wiederholt
        /// </summary>
        public string Password2
        {
            get => _Password2;
            set
            {
                SetProperty(ref _Password2, value);
                OkCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Looks up a stored credential for the instance; if one exists, both password fields are
        /// filled and SavePassword is ticked, and each setter re-evaluates the OK button.
        /// </summary>
        public RVSInstanceViewmodel RVSInstance { set { _RVSInstance = value; var cred = CredentialUtilHelper.GetCredential(_RVSInstance?.GetRVSInstance()); if (cred != null) { Password = cred.Password; Password2 = cred.Password; SavePassword = true; } } get => _RVSInstance; }
        public bool SavePassword { get => _SavePassword; set { SetProperty(ref _SavePassword, value); OkCommand.RaiseCanExecuteChanged(); } }
        /// <summary>
        /// Computed on each read, so code that changes the credential store raises PropertyChanged
        /// for it by name; without an instance it is false.
        /// </summary>
        public bool IsPasswordSaved { get { return Infrastructure.Constants.CommonConstants.IsDesignMode ? _IsPasswordSaved : (RVSInstance == null ? false : CredentialUtilHelper.HasCredentialsSaved(RVSInstance.GetRVSInstance())); } }
        #endregion Properties for Binding

        #region internelle Routinen
        /// <summary>
        /// Example: with a file chosen and Password "secret12" (8 characters), CheckPwd returns
        /// true because check2ndPassword is false, and the button is enabled; with no file it stays
        /// disabled and Message is left as it was.
        /// </summary>
        internal void _OkCommand_CanExecuteChanged(object sender, EventArgs e)
        {
            IsOkButtonEnabled = false;
            if (string.IsNullOrEmpty(PathToExportedRvs)) return;
            var ievOK = CheckPwd(Password, Password2);
            IsOkButtonEnabled = ievOK;
        }

        /// <summary>
        /// Click beim Dateiauswahl-Button. Wählt die zu übernehmende Exportdatei aus und liest deren Kommentar.
        /// </summary>
        private void FileSelectClick()
        {
            // Starts in the folder of the previously chosen file; with no file yet, the registry's
            // default import/export path is used.
            var InitialDirectory = Path.GetDirectoryName(PathToExportedRvs);
            if (string.IsNullOrEmpty(InitialDirectory))
            {
                InitialDirectory = registry.InitialImportExportPath;
            }
            openDlg.DefaultExt = "fmExport";
            openDlg.Filter = "RVS Datenbank-Export(*.fmExport)|*.fmExport";
            openDlg.InitialDirectory = InitialDirectory;
            openDlg.Multiselect = false;
            openDlg.FileName = GetFn();

            // Open document 
            bool? result = dlg.ShowOpenFileDialog(openDlg);

            // A false result closes the whole import dialog as Erroneous instead of returning to
            // the form.
            if (result == false)
            {
                CloseWindow(new ImportDialogResult { Result = CompletedState.Erroneous });
                return;
            }

            // If FileName already holds a full path, Path.Combine returns it unchanged.
            PathToExportedRvs = Path.Combine(openDlg.InitialDirectory, openDlg.FileName);

            // A ZIP archive comment is not encrypted, so it can be shown before any password is
            // entered.
            try
            {
                using (var zip = ZipFile.Read(PathToExportedRvs))
                {
                    Comment = zip.Comment;
                }
            }
            catch (Exception e)
            {
                // A file that is no readable archive is reported, and the dialog stays open.
                log?.Error(e, LogItem.Create("Fehler beim Lesen des ImportPakets"));
                Message = new SetMessageEventArgs(InfoTypes.Error, $"Fehler beim Lesen des ImportPakets: {e.Message}");
                return;
            }

            OkCommand.RaiseCanExecuteChanged();

        }

        /// <summary>
        /// Builds the default file name. Example: on a non-HO installation with system name "Main
        /// Office" it returns "RVS-Main-Office.fmExport"; on HO the Reychsnummer is used instead.
        /// </summary>
        protected string GetFn()
        {
            string fn = "";
            if (registry.InstallationType == InstallationTypeEnum.HO)
                fn = "RVS-" + settings.Reych.Reychsnummer + ".fmExport";
            else
                fn = "RVS-" + settings.Reych.MyInstance.SystemName.Replace(' ', '-') + ".fmExport";
            return fn;
        }

        /// <summary>
        /// Extracts the password-protected ExportId.xml entry into the temp folder, overwriting an
        /// earlier copy, then deserializes it and deletes the copy. Errors are not caught here;
        /// OkCommandClick reports them.
        /// </summary>
        private ExportId ExtractExportIdFromZip(string fnZip)
        {
            var tmpDir = RegistryService.GetTempPath();
            var fn = Path.Combine(tmpDir, "ExportId.xml");

            using (var zip1 = ZipFile.Read(fnZip))
            {
                zip1["ExportId.xml"].ExtractWithPassword(tmpDir, ExtractExistingFileAction.OverwriteSilently, Password);
                Comment = zip1.Comment;
            }

            var exportId = ExportId.Deserialize(FileService.ReadAllText(fn));
            FileService.Delete(fn);

            return exportId;
        }

        /// <summary>
        /// ExportId from the latest OK attempt; on success it becomes part of the dialog result.
        /// </summary>
        ExportId exportId;

        /// <summary>
        /// Runs the checks in order, and each failure returns with the dialog still open: the
        /// package must open with the password, be addressed to this instance's InstanceGuid, and
        /// come from ExpectedSourceGuid.
        /// </summary>
        private void OkCommandClick()
        {
            log?.Information(LogItem.Create($"Importiere von {this.PathToExportedRvs}"));
            try
            {
                exportId = ExtractExportIdFromZip(PathToExportedRvs);
            }
            catch (Exception e)
            {
                var s = "";
                // Only an exception message of exactly "bad password" adds the wrong-password
                // hint; other failures get the generic text.
                if (e.Message == "bad password") s = ": Password falsch";
                log?.Error(e, LogItem.Create($"Fehler beim Lesen der ExportId"));
                // A stored password that fails is removed so that the RVSInstance setter does not
                // fill it in again.
                if (IsPasswordSaved) { CredentialUtilHelper.RemoveCredentials(this.RVSInstance.GetRVSInstance()); RaisePropertyChanged("IsPasswordSaved"); }
                // Clearing the fields re-runs the OK handler, which disables the button because an
                // empty password fails the length check; the error text is set afterwards, so it
                // replaces the length hint.
                Password = "";
                Password2 = "";
                Message = new SetMessageEventArgs(InfoTypes.Error, $"Fehler beim Lesen des ImportPakets: {s}");
                return;
            }
            if (settings.Reych.MyInstance.InstanceGuid != exportId.ExportTargetGuid)
            {
                Message = new SetMessageEventArgs(InfoTypes.Error, $"Die zu übernehmende RVS ist nicht für diese RVS Installation bestimmt.");
                MessageBoxService.Show(this.Message.Message, "Import", MessageButton.OK, MessageImage.Error);
                log?.Error(LogItem.Create("{@SetMessageEventArgs}", Message));
                return;
            }
            if (this.ExpectedSourceGuid != exportId.ExportSourceGuid)
            {
                Message = new SetMessageEventArgs(InfoTypes.Error, $"Die von {exportId.ExportingRitter} zu übernehmende RVS stammt nicht von der erwarteten Aussenstelle.");
                MessageBoxService.Show(this.Message.Message, "Import", MessageButton.OK, MessageImage.Error);
                log?.Error(LogItem.Create("{@SetMessageEventArgs}", Message));
                return;
            }
            log.Debug(LogItem.Create($"IsPasswordSaved={IsPasswordSaved}, SavePassword={SavePassword}"));
            var r = new ImportDialogResult
            {
                Result = CompletedState.Completed,
                Password = Password,
                FileName = PathToExportedRvs,
                ExportId = exportId,
                SavePassword = this.SavePassword
            };
            // The anonymous object leaves out Password, so the password is not written to the log.
            log.Information(LogItem.Create("{@ImportDialogResult}", new { r.Result, r.FileName, r.ExportId, r.SavePassword }));
            CloseWindow(r);
        }

        #endregion internelle Routinen

    }


    /// <summary>
    /// Design-time data: sample texts, the password shown in clear, and _IsPasswordSaved set so
    /// that IsPasswordSaved reports true in design mode.
    /// </summary>
    public class ImportDialogVmDesign : ImportDialogViewmodel
    {
        public ImportDialogVmDesign()
        {
            Password = "1 gutes Beispiel.";
            Password2 = "1 gutes Beispiel.";
            Message = new SetMessageEventArgs(InfoTypes.Info, "Das ist eine Nachricht damit der Benutzer weiss was so arg schief läuft.\n auch mit zwei zeilen");
            Title = "RVS Import/Export";
            OkButtonText = "Weitergeben";
            PathToExportedRvs = "";
            Comment = "Lorem ipsum dolor sit amet, consetetur sadipscing elitr, sed diam nonumy eirmod tempor invidunt ut labore et dolore magna aliquyam erat, sed diam voluptua.";
            RevealPassword = RevealPasswordEnum.ShowInClear;
            WeitergabeUebernahme = "Übernehmen von Rt Hudlhudl";
            IsFileSelectEnabled = true;
            _IsPasswordSaved = true;
        }

    }
}
