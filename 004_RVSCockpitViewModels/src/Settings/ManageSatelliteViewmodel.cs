/*
 * Drives the settings tab that lists the branch installations held in the local settings, and runs
 * the setup, registration, binding and removal flows. Each command reads and changes the shared
 * ISettingsManager, persists with settings.Save() and rebuilds RVSInstances from settings and
 * registry so the list shows the new state. Files are exchanged through one folder under the
 * registry base path. A central writes an .rvsReg file with its Reych identity, a branch imports
 * it and answers with an .rvsBind file, and the central imports that file to register the branch.
 * Status text goes out as SetMessageEvent on the event aggregator, and popups go through the
 * dialog service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

using RVSCockpit.DAL.Services;
using RVSCockpit.Models.ReychsDescriptor;
using RVSCockpit.Models.ReychsStammdaten;
using RVSCockpit.ViewModels.LaunchRVS;
using RVSCockpit.ViewModels.PopupOverlay;

using Infrastructure.DialogServices;
using Infrastructure.DialogServices.MessageBox;
using Infrastructure.Events;
using Infrastructure.FrameworkDialogs;

using LogServices;
using Destructurama.Attributed;

using SettingsService;
using SettingsService.Events;
using SettingsService.Interfaces;

using Prism.Events;
using Prism.Mvvm;

namespace RVSCockpit.ViewModels.Settings
{
    public class ManageSatelliteViewmodel
        : TabBaseViewmodel
    {
        /// <summary>
        /// Internal, so ManageSatelliteDesignVM can assign settings and registry directly after
        /// using the parameterless constructor.
        /// </summary>
        internal ISettingsManager settings;
        internal IRegistryService registry;
        internal ISaveFileDialog saveDlg;
        internal IOpenFileDialog openDlg;
        internal IDialogService dlg;
        internal IEventAggregator ev;

#pragma warning disable CS0169, CS0649
        /// <summary>
        /// NotLogged keeps this member out of the properties that Destructurama captures when the
        /// view model is destructured into a log event.
        /// </summary>
        [NotLogged]
        internal ILogService log { get; set; }
#pragma warning restore CS0169, CS0649

        /// <summary>
        /// Filters use the file dialog form "label|pattern"; .rvsReg files carry a Reych identity
        /// and .rvsBind files carry a branch's answer to it.
        /// </summary>
        const string RVSZentraleFilter = "RVS Zentrale(*.rvsReg)|*.rvsReg";
        const string RVSZentraleExt = "rvsReg";
        const string RVSLinkFilter = "RVS Aussenstelle(*.rvsBind)|*.rvsBind";
        /// <summary>
        /// Default name offered for registration files, which resolves to "RVS-Zentrale.rvsReg".
        /// </summary>
        const string RVSZentraleFilename = "RVS-Zentrale." + RVSZentraleExt;
        const string RVSLinkExt = "rvsBind";

        private ObservableCollection<RVSInstanceViewmodel> _RVSInstances;
        private RVSHeaderSortViewmodel _HeaderSort;
        private InstallationTypeEnum _InstallType;
        private RelayCommand<string> _SortCommandCommand;
        private RelayCommand _SetupCommand;
        private RelayCommand<RVSInstanceViewmodel> _DeleteCommand;
        private RelayCommand _RegisterRVSInstanceCommand;
        private RelayCommand _ExportRVSInstanceCommand;
        private RelayCommand _BindToZentraleCommand;

        /// <summary>
        /// Assigns no services and wires no events or commands; ManageSatelliteDesignVM uses it and
        /// sets settings and registry itself.
        /// </summary>
        public ManageSatelliteViewmodel() { }

        public ManageSatelliteViewmodel(ISettingsManager _settings, IRegistryService _regSrev, ISaveFileDialog _saveDialog, IOpenFileDialog _openDialog, IDialogService _dlg, IEventAggregator _ev, ILogService _log)
        {
            log = _log;
            settings = _settings;
            registry = _regSrev;
            saveDlg = _saveDialog;
            openDlg = _openDialog;
            dlg = _dlg;
            ev = _ev;

            // RemoveCredentialCommand is a get-only property, so it is created here, while the
            // other commands are created lazily in their getters.
            RemoveCredentialCommand = new RelayCommand<RVSInstanceViewmodel>(RemoveCredentialClick);

            var rvss = RVSInstanceViewmodels.GetRVSInstances(settings, registry);
            // Assigned through the backing field because HeaderSort is still null at this point,
            // and the RVSInstances setter would call Reset on it.
            _RVSInstances = new ObservableCollection<RVSInstanceViewmodel>(rvss);

            Header = "RVS ReychsInstanz";
            HeaderSort = new RVSHeaderSortViewmodel();
            // The install type comes from the registry, and later only a confirmed setup changes
            // it.
            _InstallType = registry.InstallationType;

            // Lets other parts of the application open the setup popup by publishing
            // ShowSetupEvent instead of holding this command.
            ev.GetEvent<ShowSetupEvent>().Subscribe(args => {
                SetupCommand.Execute();
            });

            // Swaps in the published settings object and rebuilds the rows through the backing
            // field, so HeaderSort is not reset; ReychsInstanz and the rows raise change notification.
            ev.GetEvent<SettingsUpdatedEvent>().Subscribe(arg => {
                settings = arg.Settings;
                var instances = RVSInstanceViewmodels.GetRVSInstances(settings, registry);
                _RVSInstances = new ObservableCollection<RVSInstanceViewmodel>(instances);
                RaisePropertyChanged(nameof(RVSInstances));

                RaisePropertyChanged("ReychsInstanz");
            });
        }

        /// <summary>
        /// Reads through the current settings object, so it follows each replacement made by
        /// SettingsUpdatedEvent.
        /// </summary>
        public Reych ReychsInstanz { get { return settings.Reych; } }

        public ObservableCollection<RVSInstanceViewmodel> RVSInstances {
            get { return _RVSInstances; }
            // Any sort markers described the old rows, so they are cleared whenever a new
            // collection is assigned.
            set {
                SetProperty(ref _RVSInstances, value);
                HeaderSort.Reset();
            }
        }

        public RVSHeaderSortViewmodel HeaderSort {
            get { return _HeaderSort; }
            set { SetProperty(ref _HeaderSort, value); }
        }

        public InstallationTypeEnum InstallType {
            get { return _InstallType; }
            set { SetProperty(ref _InstallType, value); }
        }


        public RelayCommand<string> SortCommandCommand {
            get {
                // Created on first access and cached, so bindings always get the same command
                // instance.
                _SortCommandCommand = _SortCommandCommand ?? new RelayCommand<string>(SortCommandClick);
                return _SortCommandCommand;
            }
        }
        void SortCommandClick(string column)
        {
            switch (column) {
                case "Rittername":
                    break;

                case "SystemName":
                    break;

                case "Created":
                    break;

                case "LastExportToTimestamp":
                    break;

                case "LastImportFromTimestamp":
                    break;
            }
        }


        public RelayCommand SetupCommand {
            get {
                _SetupCommand = _SetupCommand ?? new RelayCommand(SetupClick);
                return _SetupCommand;
            }
        }
        /// <summary>
        /// Prefills the setup popup with the current identity. MyInstance is null before the first
        /// setup, and the null-conditional then passes a null Rittername.
        /// </summary>
        private void SetupClick()
        {
            var rvs = settings.Reych.MyInstance;
            var arg = new InstallTypePopupArg() {
                Rittername = rvs?.Rittername,
                InstallType = registry.InstallationType,
                ReychsName = settings.Reych.Reychsname,
                Reychsnummer = settings.Reych.Reychsnummer,
            };

            ShowSetup(arg);
        }

        /// <summary>
        /// Returns the confirmation the callback stored by the time ShowPopup returns; if the
        /// callback has not run, the unconfirmed default is returned.
        /// </summary>
        private InstallTypePopupConfirmation ShowSetup(InstallTypePopupArg arg)
        {

            var notification = new InstallTypePopupNotification() {
                Title = "Installation",
                Arg = arg
            };
            InstallTypePopupConfirmation confirmation = new InstallTypePopupConfirmation() { Confirmed = false };

            dlg.ShowPopup<InstallTypePopupNotification, InstallTypePopupConfirmation>(
                "InstallTypePopUpView",
                notification,
                (obj) => {
                    confirmation = obj;
                    if (obj.Confirmed) {
                        // Only a central installation takes the entered Reych name and number and
                        // makes the new guid both the Reych guid and the database owner guid. A
                        // branch gets its Reych identity later from binding.
                        if (registry.InstallationType == InstallationTypeEnum.ZentraleRVS) {
                            settings.Reych.Reychsname = obj.Arg.ReychsName;
                            settings.Reych.Reychsnummer = obj.Arg.Reychsnummer;
                            settings.Reych.ReychsGuid = obj.MyNewGuid;
                            settings.CurrentDbOwnerGuid = obj.MyNewGuid;
                        }
                        // The own instance is replaced by one built from the popup values and the
                        // new guid, and it is saved before InstallType is updated and notifies the
                        // view.
                        var me = new RVSInstance(obj.MyNewGuid, registry.InstallationType, obj.Arg.SystemName, obj.Arg.Rittername);
                        settings.Reych.MyInstance = me;
                        settings.Save();
                        InstallType = registry.InstallationType;
                    }
                });
            return confirmation;
        }


        public RelayCommand<RVSInstanceViewmodel> DeleteCommand {
            get {
                _DeleteCommand = _DeleteCommand ?? new RelayCommand<RVSInstanceViewmodel>(DeleteClick);
                return _DeleteCommand;
            }
        }
        /// <summary>
        /// A null row is ignored; otherwise nothing changes until the user confirms the question
        /// popup.
        /// </summary>
        private void DeleteClick(RVSInstanceViewmodel rvs)
        {
            if (rvs == null)
                return;

            dlg.ShowPopup<MessagePopupNotification, MessagePopupConfirmation>(
                view: "MessagePopupView",
                notification: new MessagePopupNotification(
                    notificationType: InfoTypes.Question,
                    message: $"Möchten Sie {rvs.InstallationType} von {rvs.Rittername} wirklich löschen?") {
                    CancelButton = new ButtonInfo() { IsVisible = true, Label = "Nein" },
                    OKButton = new ButtonInfo() { IsVisible = true, Label = "Ja" },
                },
                callback: (MessagePopupConfirmation result) => {
                    // Only the OK ("Ja") button continues; cancel or closing the popup leaves
                    // settings untouched.
                    if (result.ButtonClicked == Buttons.Ok) {

                        if (rvs.HasCredentialsStored) {
                            // Removes the stored password only when the row is flagged as having
                            // one, and the boolean result is not checked here.
                            CredentialUtilHelper.RemoveCredentials(rvs.GetRVSInstance());
                        }

                        // A branch row removes one branch by its guid, and a central row removes
                        // the Reych itself. SatDiag and other types change nothing but still reach
                        // the refresh below.
                        switch (rvs.InstallationType) {
                            case InstallationTypeEnum.SatRvs:
                                settings.Reych.RemoveRVS(rvs.InstanceGuid);
                                settings.Save();
                                break;
                            case InstallationTypeEnum.ZentraleRVS:
                                settings.Reych.RemoveReych();
                                settings.Save();
                                break;

                            case InstallationTypeEnum.SatDiag:
                                break;

                            default:
                                break;
                        }

                        // Every confirmed deletion rebuilds the list (which also resets sorting)
                        // and publishes a positive message, whatever case was taken above.
                        UpdateInstances($"RVS Aussenstelle {rvs.SystemName} entfernt.");

                    }
                }
            );
        }

        public RelayCommand<RVSInstanceViewmodel> RemoveCredentialCommand { get; }
        /// <summary>
        /// Asks through a modal Yes/No message box, and any answer other than Yes stops here.
        /// </summary>
        private void RemoveCredentialClick(RVSInstanceViewmodel instanceVm)
        {
            var rvs = instanceVm.GetRVSInstance();
            var mbr = MessageBoxService.Show(
                $"Soll Sie das Passwort für {instanceVm.Rittername} auf {instanceVm.SystemName}({instanceVm.InstallationsModeText}) wirklich gelöscht werden?",
                "Einstellungen",
                MessageButton.YesNo,
                MessageImage.Question);
            if (mbr != MessageResult.Yes)
                return;

            // The boolean from RemoveCredentials chooses between a positive and a negative status
            // message.
            if (CredentialUtilHelper.RemoveCredentials(rvs)) {
                ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.Positive, $"Passwort für {instanceVm.Rittername} gelöscht"));
            }
            else {
                ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.Negative, $"Das Passwort für {instanceVm.Rittername} konnte nicht gelöscht werden"));
            }
            // Raises change notification for the unchanged collection object, so bindings read the
            // rows again without the list being rebuilt.
            RaisePropertyChanged("RVSInstances");
        }

        public RelayCommand RegisterRVSZentraleCommand {
            get {
                _RegisterRVSInstanceCommand = _RegisterRVSInstanceCommand ?? new RelayCommand(RegisterRVSInstanceClick);
                return _RegisterRVSInstanceCommand;
            }
        }
        /// <summary>
        /// Uses the "Kennung" subfolder of registry.BasePath for every import and export, creating
        /// it on first use.
        /// </summary>
        private string GetExportImportDirectory()
        {
            var directory = Path.Combine(registry.BasePath, "Kennung");
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
            return directory;
        }
        private void RegisterRVSInstanceClick()
        {
            // The open dialog object is shared with BindToZentraleClick, which presets a
            // registration filename, so the name and options are reset here.
            openDlg.FileName = "";
            openDlg.Multiselect = false;
            openDlg.InitialDirectory = GetExportImportDirectory();
            openDlg.Filter = RVSLinkFilter;
            openDlg.DefaultExt = RVSLinkExt;
            var rslt = dlg.ShowOpenFileDialog(openDlg);
            // The dialog result is a nullable bool, so both false and null count as cancel.
            if (rslt == true) {
                ResponseToken resp = null;
                try {
                    // A read failure is logged and reported in the status bar, then rethrown, so
                    // the caller still receives the exception and nothing is added.
                    resp = ResponseToken.ToDocument(openDlg.FileName);
                }
                catch (Exception ex) {
                    log.Error(ex, LogItem.Create("ResponseToken"));
                    ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.Negative, $"Fehler: RVS Bindung konnte nicht gelesen werden. Datei: {openDlg.FileName}."));
                    throw;
                }
                // A false result from AddRVS means the branch is not added. The message names the
                // two reasons, already connected or bound to another Reych, and nothing is saved.
                if (!settings.Reych.AddRVS(resp)) {
                    ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(
                        InfoTypes.Negative,
                        $"Fehler: RVS Aussenstelle {resp.Response.SystemName} ist bereits verbunden oder von einem anderen Reych."));
                    return;
                }
                // Saved only after a successful add, so a rejected file never changes the stored
                // settings.
                settings.Save();
                UpdateInstances($"RVS Aussenstelle {resp.Response.SystemName} von {resp.Response.Rittername} erfolgreich verbunden");
            }
        }
        /// <summary>
        /// Rebuilds the rows through the RVSInstances setter, which also resets sorting, then
        /// reports the given text as a positive status.
        /// </summary>
        private void UpdateInstances(string message)
        {
            var rvss = RVSInstanceViewmodels.GetRVSInstances(settings, registry);
            RVSInstances = new ObservableCollection<RVSInstanceViewmodel>(rvss);
            ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.Positive, message));
        }

        public RelayCommand ExportRVSInstanceCommand {
            get {
                _ExportRVSInstanceCommand = _ExportRVSInstanceCommand ?? new RelayCommand(ExportRVSInstanceClick);
                return _ExportRVSInstanceCommand;
            }
        }
        /// <summary>
        /// Generates an RVS Registration document that has to be carried
        /// to the RVS-Zentrale to get bound.
        /// </summary>
        private void ExportRVSInstanceClick()
        {
            saveDlg.AddExtension = true;
            saveDlg.Filter = RVSZentraleFilter;
            saveDlg.InitialDirectory = GetExportImportDirectory();

            saveDlg.FileName = RVSZentraleFilename;
            var rslt = dlg.ShowSaveFileDialog(saveDlg);
            if (rslt == true) {
                // The token carries only the guid, name and number of this installation's Reych
                // and is written to the path the user chose.
                var response = new ReychsToken() {
                    Data = new ReychsData() {
                        ReychsGuid = settings.Reych.ReychsGuid,
                        ReychsName = settings.Reych.Reychsname,
                        Reychsnummer = settings.Reych.Reychsnummer,
                    }
                };
                response.Save(saveDlg.FileName);

                ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.Positive, $"RVS Registrierung erfolgreich in {saveDlg.FileName} gespeichert"));
            }
        }

        public RelayCommand BindToZentraleCommand {
            get {
                _BindToZentraleCommand = _BindToZentraleCommand ?? new RelayCommand(BindToZentraleClick);
                return _BindToZentraleCommand;
            }
        }
        private void BindToZentraleClick()
        {
            // Clears the status bar first, so a message left from an earlier action is not shown
            // during this flow.
            ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.None, ""));

            // Preselects the name that ExportRVSInstanceClick suggests for registration files.
            openDlg.FileName = RVSZentraleFilename;
            openDlg.InitialDirectory = GetExportImportDirectory();
            openDlg.Multiselect = false;
            openDlg.Filter = RVSZentraleFilter;
            openDlg.DefaultExt = RVSZentraleExt;

            // Filled at the end of the method, after every path except a rethrown read error,
            // including a cancelled dialog.
            List<RVSInstanceViewmodel> rvss;  // for refresh
            var rslt = dlg.ShowOpenFileDialog(openDlg);
            if (rslt == true) {
                ReychsToken reychsToken = null;
                try {
                    reychsToken = ReychsToken.ToDocument(openDlg.FileName);
                }
                catch (Exception ex) {
                    ev.GetEvent<SetMessageEvent>()
                        .Publish(new SetMessageEventArgs(InfoTypes.Negative, "Fehler beim Einlesen der Reychskennung"));
                    log.Error(ex, LogItem.Create("Reychskennung"));
                    // Rethrowing skips the refresh at the end of the method, and settings stay
                    // unchanged.
                    throw;
                }

                // The own instance is read before any change; it must already exist from setup,
                // because its names are used for the answer file.
                var me = settings.Reych.MyInstance;
                // The Reych is adopted only when its guid differs from the stored one and a binding
                // file is saved. If the file holds the guid already stored, nothing is saved, no
                // .rvsBind is written and an error is shown.
                if (settings.Reych.ReychsGuid != reychsToken.Data.ReychsGuid) {
                    saveDlg.DefaultExt = RVSLinkExt;
                    saveDlg.Filter = RVSLinkFilter;
                    saveDlg.InitialDirectory = GetExportImportDirectory();
                    // Suggests the machine name with the binding extension, for example machine
                    // "PC1" gives "PC1.rvsBind".
                    saveDlg.FileName = System.IO.Path.ChangeExtension(Environment.MachineName, RVSLinkExt);
                    rslt = dlg.ShowSaveFileDialog(saveDlg);
                    if (rslt == true) {
                        settings.Reych.ReychsGuid = reychsToken.Data.ReychsGuid;
                        settings.Reych.Reychsname = reychsToken.Data.ReychsName;
                        settings.Reych.Reychsnummer = reychsToken.Data.Reychsnummer;
                        // The central becomes this branch's instance under the Reych guid and holds the
                        // database, so the branch can take over its hand-over.
                        settings.Reych.AddRVS(new RVSInstance(reychsToken.Data.ReychsGuid, InstallationTypeEnum.ZentraleRVS, reychsToken.Data.Reychsnummer.ToString(), reychsToken.Data.ReychsName));
                        settings.CurrentDbOwnerGuid = reychsToken.Data.ReychsGuid;
                        // Saved only once the binding file is chosen, so cancelling that dialog
                        // leaves the branch unbound and the same file can be read again.
                        settings.Save();

                        // The answer holds the imported ReychsToken unchanged together with this
                        // branch's guid, type and names, stamped with the current local time.
                        ResponseData data = new ResponseData() {
                            Created = DateTime.Now,
                            InstallationType = registry.InstallationType,
                            InstanceGuid = settings.Reych.MyInstance.InstanceGuid,
                            ReychsToken = reychsToken,
                            Rittername = me.Rittername,
                            SystemName = me.SystemName,
                        };
                        ResponseToken response = new ResponseToken() { Response = data };
                        response.Save(saveDlg.FileName);

                        ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.Positive, $"RVS Bindung erfolgreich in {saveDlg.FileName} gespeichert"));
                    }
                }
                else {
                    ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.Negative, $"Die Aussenstelle ist bereits mit Reych {settings.Reych.Reychsname}({settings.Reych.Reychsnummer}) verbunden."));
                }
            }

            // Rebuilds the rows through the setter, so sort markers are reset after every
            // completed or cancelled bind attempt.
            rvss = RVSInstanceViewmodels.GetRVSInstances(settings, registry);
            RVSInstances = new ObservableCollection<RVSInstanceViewmodel>(rvss);
        }
    }
}
