/*
 * Backs a settings tab that compares the installed and available database versions and drives
 * downloading and installing updates. Whenever the tab becomes active, or a settings-navigation
 * event arrives while it is active, UpdateRvsVersion reloads the update info through the DbInfo
 * setter. That setter recomputes button visibility, both versions and the status text, and then
 * the command predicates are queried again. A background download runs on its own thread with a
 * cancellation token, and its progress and completion events are marshalled back to the UI
 * dispatcher captured when the download started. Installing from the downloaded archive or from a
 * picked file passes backup checks and a modal worker dialog, after which the info is reloaded.
 */
using CommonServiceLocator;
using Infrastructure.Constants;
using Infrastructure.DialogServices;
using Infrastructure.DialogServices.MessageBox;
using Infrastructure.Events;
using Infrastructure.FileServices;
using Infrastructure.FrameworkDialogs;
using Infrastructure.Services;
using LogServices;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using RVSCockpit.DAL.Events;
using RVSCockpit.DAL.Services;
using RVSCockpit.DAL.UpdateRVS;
using RVSCockpit.DAL.WebServices;
using RVSCockpit.Models.RVS15Version;
using RVSCockpit.ViewModels.ModalDialogs;
using RVSCockpit.ViewModels.Services;
using SettingsService.Interfaces;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Threading;
using System.Windows.Threading;

namespace RVSCockpit.ViewModels.Settings
{
    /// <summary>
    /// The view model implements Prism's IActiveAware and INavigationAware, so the region host can
    /// mark it active and reuse it on navigation. Most enable and visibility decisions are
    /// re-derived from DbInfo each time it is reassigned.
    /// </summary>
    public class DbUpdateViewmodel : TabBaseViewmodel, Prism.IActiveAware, Prism.Regions.INavigationAware
    {


        #region Resources
        /// <summary>
        /// Caption shared by the information boxes in UpdateRvsVersion and the prompt about an
        /// interrupted download.
        /// </summary>
        private const string MessageCaption = "RVS17 Aktualisierung";
        #endregion // Resources

        #region Owned Types

        /// <summary>
        /// Set from NetworkStatus in the constructor and from InternetStatusChangedEvent
        /// afterwards.
        /// </summary>
        public enum InternetAvailableEnum { Yes = 1, No = 0 }

        /// <summary>
        /// Among these values, the DbInfo setter assigns KeinerSichtbar, DownloadVisible,
        /// PartDownloadVisible and Install, chosen from the download strategy.
        /// </summary>
        public enum ButtonVisibilityEnum { KeinerSichtbar = 0, DownloadVisible = 1, PartDownloadVisible = 2, Install = 3, AlleSichtbar = 4 }

        /// <summary>
        /// The Display descriptions give the German labels for the two data-update flags
        /// RvsDatenUpdate and Rvs15Update.
        /// </summary>
        public enum YesNo
        {
            [Display(Description = "Nein")]
            No = 0,

            [Display(Description = "Ja")]
            Yes = 1 }

        #endregion


        #region Member-Variables
        // Services
        private ILogService log;
        /// <summary>
        /// registry is read only by the null check in UpdateRvsVersion, where it decides whether a
        /// version refresh happens at all.
        /// </summary>
        private IRegistryService registry;
        private IDialogService dlg;
        private IOpenFileDialog ofd;
        private IFolderBrowserDialog folderdlg;
        private ISettingsManager settings;
        private IEventAggregator ev;
        /// <summary>
        /// Download service whose Completed and ProgressChanged events are attached once in the
        /// constructor; both fire on the download thread.
        /// </summary>
        private IDownloadRvs<DbUpdateInfo> rvsDownload;

        private InternetAvailableEnum _InternetAvailable;
        /// <summary>
        /// This field and _RemoteVersion are also written directly by the DbInfo setter, bypassing
        /// the property setters, followed by explicit change notifications.
        /// </summary>
        private RvsVersion _LocalVersion;
        private RvsUpdate _RemoteVersion;
        private bool _IsActive;
        private DbUpdateInfo _DbInfo;
        private ButtonVisibilityEnum _ButtonVisibility;
        /// <summary>
        /// Resolved lazily by NavigateTo on first use and cached afterwards.
        /// </summary>
        private IRegionManager rmgr;
        private SetMessageEventArgs _Message;
        #endregion

        /// <summary>
        /// Initialised with an empty delegate, so any invocation needs no null check.
        /// </summary>
        public event EventHandler IsActiveChanged = delegate { };

        #region ctor

        /// <summary>
        /// Sets only the header; every service, DownloadVm and DbInfo stay null in an instance
        /// built this way.
        /// </summary>
        public DbUpdateViewmodel()
        {
            this.Header = Properties.Resources.TabHeaderDBUpdate;
        }

        /// <summary>
        /// Dependencies come from the container. _dwnVm holds the progress state shared with the
        /// view, and _ofd is reused by both file-picking commands.
        /// </summary>
        public DbUpdateViewmodel(ILogService _log, IRegistryService _reg, IDialogService _dlg,
            IOpenFileDialog _ofd, ISettingsManager _set, IEventAggregator _ev,
            IFolderBrowserDialog _fldr, IDownloadRvs<DbUpdateInfo> _dwnld, DownloadViewModel _dwnVm)
        {
            log = _log; registry = _reg; ofd = _ofd; dlg = _dlg; settings = _set; ev = _ev;
            // The status goes through the InternetAvailable setter, so ShowUpdateInfo is
            // re-announced as well.
            ev.GetEvent<DAL.Events.InternetStatusChangedEvent>().Subscribe(arg =>
            {
                this.InternetAvailable = (arg.IsActive) ? InternetAvailableEnum.Yes : InternetAvailableEnum.No;
            });
            // Refreshes only when this tab is the active one; an inactive tab refreshes later when
            // IsActive is set to true.
            ev.GetEvent<Infrastructure.Events.NavigateSettingsEvent>().Subscribe(arg =>
            {
                if (this._IsActive)
                {
                    this.UpdateRvsVersion();
                }
            });

            // The initial status is written to the field directly, so no change notification is
            // raised during construction.
            this._InternetAvailable = (NetworkStatus.IsAvailable) ? InternetAvailableEnum.Yes : InternetAvailableEnum.No; ;
            folderdlg = _fldr;

            // for BackgroundDownload
            rvsDownload = _dwnld;
            // These handlers stay attached for the lifetime of the instance. They use
            // uiDispatcher, which DoDownload assigns before any download starts.
            rvsDownload.Completed += RvsDownload_Completed;
            rvsDownload.ProgressChanged += RvsDownload_ProgressChanged;

            // get info about available and installed RVS Version
            _DbInfo = DbUpdateInfoServices.GetUpdateInfo();
            // The info loaded just above was stored in the field rather than through the DbInfo
            // setter. ButtonVisibility, LocalVersion and RemoteVersion therefore keep their
            // defaults until the first refresh assigns DbInfo.
            DownloadVm = _dwnVm;
            this.Header = Properties.Resources.TabHeaderDBUpdate; // must be set again after child constructors has been run

        }
        #endregion // ctor

        #region Properties

        public InternetAvailableEnum InternetAvailable
        {
            get { return this._InternetAvailable; }
            set
            {
                SetProperty(ref _InternetAvailable, value);
                // ShowUpdateInfo is computed from this value, so its binding only refreshes
                // through this explicit notification.
                RaisePropertyChanged("ShowUpdateInfo");
            }
        }

        /// <summary>
        /// True only when online, remote data has been loaded and the remote strategy is
        /// Rvs15Update. For example, when offline it is false whatever the remote data says.
        /// </summary>
        public bool ShowUpdateInfo
        {
            get
            {
                if (this.InternetAvailable == InternetAvailableEnum.No) return false; // bei keiner Online-Verbindung
                if (this.RemoteVersion == null) return false; // wenn keine Daten abgefragt wurden
                // Zeigt Update Application Button an
                // kann nur angeklickt werden wenn Internet vorhanden ist
                return (this.RemoteVersion.RvsUpdateStrategy == RvsUpdate.UpdateStrategy.Rvs15Update) ?
                    true : false;
            }
        }

        public RvsVersion LocalVersion
        {
            get { return this._LocalVersion; }
            set
            {
                SetProperty(ref _LocalVersion, value);
            }
        }

        public RvsUpdate RemoteVersion
        {
            get { return this._RemoteVersion; }
            set
            {
                SetProperty(ref _RemoteVersion, value);
                // Both properties are computed, so the view only sees changes through these
                // explicit notifications.
                RaisePropertyChanged("ShowUpdateInfo");
                RaisePropertyChanged("Rvs15Update");
            }
        }

        /// <summary>
        /// Yes for the DatenUpdate and Data14Update strategies of the info's remote version.
        /// Because Data14Update also makes Rvs15Update return Yes, both flags can be Yes together.
        /// </summary>
        public YesNo RvsDatenUpdate
        {
            get
            {
                return (this.DbInfo != null &&
                   (this.DbInfo.RemoteVersion?.RvsUpdateStrategy == RvsUpdate.UpdateStrategy.DatenUpdate ||
                   this.DbInfo.RemoteVersion?.RvsUpdateStrategy == RvsUpdate.UpdateStrategy.Data14Update)) ?
                    YesNo.Yes : YesNo.No;
            }
        }

        /// <summary>
        /// Reads DbInfo.RemoteVersion rather than the RemoteVersion property, so assigning
        /// RemoteVersion after an install does not change this flag until DbInfo is reloaded.
        /// </summary>
        public YesNo Rvs15Update
        {
            get
            {
                return (this.DbInfo != null &&
                   (this.DbInfo.RemoteVersion?.RvsUpdateStrategy == RvsUpdate.UpdateStrategy.Rvs15Update ||
                   this.DbInfo.RemoteVersion?.RvsUpdateStrategy == RvsUpdate.UpdateStrategy.Data14Update)) ?
                    YesNo.Yes : YesNo.No;
            }
        }
        /// <summary>
        /// Wird vom Main ViewModel gesetzt wenn der Tab ausgewählt/verlassen wird.
        /// </summary>
        public bool IsActive
        {
            get { return this._IsActive; }
            set
            {
                // Plain assignment without SetProperty: every assignment of true triggers a full
                // refresh, even when the tab was already active; a change is announced.
                var changed = this._IsActive != value;
                this._IsActive = value;
                if (changed) IsActiveChanged(this, EventArgs.Empty);
                log.Information(LogItem.Create($"Activ={value}"));
                if (this._IsActive)
                {
                    this.UpdateRvsVersion();
                }
            }
        }

        public DbUpdateInfo DbInfo
        {
            get { return this._DbInfo; }
            set
            {
                // Every assignment rebuilds what the tab shows: the message is cleared, the
                // buttons are reset, then the versions are copied. The value must not be null,
                // because RequiredAction is read without a check.
                SetProperty(ref _DbInfo, value);
                Message = new SetMessageEventArgs(InfoTypes.ShowInfoMessage, "");
                _ButtonVisibility = ButtonVisibilityEnum.KeinerSichtbar;
                // Buttons appear only when an update or a new installation is required. For
                // example, Update with strategy Installation gives Install, while Fehler with
                // strategy Download leaves KeinerSichtbar.
                if ((_DbInfo.RequiredAction == DbUpdateInfo.DbUpdateActionEnum.Update) ||
                                    (_DbInfo.RequiredAction == DbUpdateInfo.DbUpdateActionEnum.Neuinstallation))
                {
                    // Default is no Button visible
                    _ButtonVisibility = ButtonVisibilityEnum.KeinerSichtbar;

                    // set Buttonvisibility according to Download state
                    switch (_DbInfo.DownloadStrategy)
                    {
                        case DbUpdateInfo.DbDownloadStrategyEnum.Kein_DB_Update:
                            break;
                        case DbUpdateInfo.DbDownloadStrategyEnum.Download:
                            _ButtonVisibility = ButtonVisibilityEnum.DownloadVisible;
                            break;
                        case DbUpdateInfo.DbDownloadStrategyEnum.Installation:
                            _ButtonVisibility = ButtonVisibilityEnum.Install;
                            break;
                        case DbUpdateInfo.DbDownloadStrategyEnum.Download_ist_unterbrochen:
                            _ButtonVisibility = ButtonVisibilityEnum.PartDownloadVisible;
                            // This hint replaces the empty message set at the top of the setter.
                            Message = new SetMessageEventArgs(InfoTypes.ShowHintMessage, "Das Herunterladen kann jetzt fortgesetzt werden.");
                            break;
                    }
                }
                // The field was written directly, so the change is announced by hand.
                RaisePropertyChanged("ButtonVisibility");

                // The versions are taken from the info so that both version displays and the
                // derived flags stay in step with it.
                _RemoteVersion = _DbInfo.RemoteVersion;
                _LocalVersion = _DbInfo.InstalledVersion;
                RaisePropertyChanged("RemoteVersion");
                RaisePropertyChanged("LocalVersion");
                RaisePropertyChanged("ShowUpdateInfo");
                RaisePropertyChanged("Rvs15Update");
                RaisePropertyChanged("RvsDatenUpdate");

                // Logs the whole info and the chosen visibility on every assignment.
                log?.Information(LogItem.Create("{@DbUpdateInfo}", _DbInfo));
                log?.Information(LogItem.Create($"ButtonVisibility={_ButtonVisibility}"));
            }
        }

        public ButtonVisibilityEnum ButtonVisibility
        {
            get { return this._ButtonVisibility; }
            set
            {
                SetProperty(ref _ButtonVisibility, value);
            }
        }

        #endregion


        #region Methods


        /// <summary>
        /// Clears the status line, reloads the info and reacts to the required action. Some actions
        /// only inform the user, while others redirect to another view and leave early, skipping
        /// the date warning and the command refresh.
        /// </summary>
        private void UpdateRvsVersion()
        {
            this.ShowMessage(new SetMessageEventArgs(InfoTypes.ShowInfoMessage, ""));
            // An instance built without services has no registry, and this check skips the whole
            // refresh for it.
            if (this.registry != null)
            {
                this.DbInfo = DbUpdateInfoServices.GetUpdateInfo();
                if (this.DbInfo != null)
                {
                    switch (this.DbInfo.RequiredAction)
                    {
                        // " Die RVS Datenbank ist aktuell"
                        //--> normal operation
                        case DbUpdateInfo.DbUpdateActionEnum.Installationdeaktiviert:
                            {
                                // The box is modal, but processing continues afterwards to the
                                // date warning and the command refresh.
                                MessageBoxService.Show(this.DbInfo.Message, MessageCaption, MessageButton.OK, MessageImage.Information);
                            }
                            break;

                        //" Die RVS Aktualisierung kann nun durchgeführt werden"
                        case DbUpdateInfo.DbUpdateActionEnum.Update:
                        case DbUpdateInfo.DbUpdateActionEnum.Neuinstallation:
                            // hier gehen wir in die Aktualisierung
                            break;

                        // " Fehler beim RVS Zugriff!"
                        case DbUpdateInfo.DbUpdateActionEnum.Fehler:
                            {
                                // Sets the bound Message without publishing it. A Fehler result
                                // also suppresses the date warning below and makes the
                                // local-install and download predicates return false.
                                Message = new SetMessageEventArgs(InfoTypes.ShowWarningMessage, this.DbInfo.Message);
                            }
                            break;
                        // "Die RVS Datenbanken müssen auf .... aktualisiert werden!"
                        case DbUpdateInfo.DbUpdateActionEnum.Aktualisieren:
                        case DbUpdateInfo.DbUpdateActionEnum.Installieren:
                            {
                                MessageBoxService.Show(this.DbInfo.Message, MessageCaption, MessageButton.OK, MessageImage.Information);

                                // The databases have to be brought up to date first, so the user
                                // is sent to the backup and restore view.
                                this.NavigateTo("MainContentRegion", "BackupRestoreView");

                            }
                            // Returning here leaves every command state as it was before.
                            return;

                        // " Die RVS Datenbank ist falsch registriert!"
                        // " Die Rechenmodule in der Datenbank sind falsch registriert!"
                        // " Um die Datenbank zu aktualisieren muss schuss.ini existieren!"
                        // " Um die Datenbank zu aktualisieren muss rvs.ini existieren!"
                        // " Die RVS Datenbank ist falsch registriert oder schuss.ini nicht vorhanden!"
                        case DbUpdateInfo.DbUpdateActionEnum.RegistryDeaktual:
                        case DbUpdateInfo.DbUpdateActionEnum.ModulesDeaktual:
                        case DbUpdateInfo.DbUpdateActionEnum.NoSchuss_ini:
                        case DbUpdateInfo.DbUpdateActionEnum.NoRVS_ini:
                        case DbUpdateInfo.DbUpdateActionEnum.RegistryOrSchuss_Incorrect:
                            {
                                // normale aktualisierung

                            }
                            break;

                        // "Sie haben RVS noch nie genutzt. Vor der Aktualisierung müssen sie RVS starten"
                        case DbUpdateInfo.DbUpdateActionEnum.Inaktiv:
                            {
                                MessageBoxService.Show("Vor der Aktualisierung muss einmal RVS17 gestartet werden", MessageCaption, MessageButton.OK, MessageImage.Information);
                                // RVS has to have run once before updating, so a start request is
                                // published and the launch view is opened.
                                this.ev.GetEvent<RVSStartRequestEvent>().Publish(new Infrastructure.Events.RVSStartRequestEventArgs());
                                this.NavigateTo("MainContentRegion", "LaunchRVSView");
                            }
                            return;
                        default:
                            break;
                    }
                }
                // Add a message to let the user know that the Local RVS version might not be correct
                // if there were no hits in the Registry table
                if ((this.LocalVersion.LastRvsUpdateDate == DateTime.MinValue) &&
                     (this.DbInfo.RequiredAction != DbUpdateInfo.DbUpdateActionEnum.Fehler))
                {
                    // A LastRvsUpdateDate of DateTime.MinValue marks that no registry entry was
                    // found. A Fehler result skips this warning because it already carries its own
                    // message.
                    this.ShowMessage(new SetMessageEventArgs(InfoTypes.ShowWarningMessage, "Die RVS Datenbanken müssen aktualisiert werden."));
                }
            }
            // Each predicate reads the freshly loaded DbInfo. Evaluating CmdInstallDbUpdate's
            // predicate also recomputes IsRemoteInstallEnabled and may publish a warning.
            this.CmdUpdateFromLocalCommand.RaiseCanExecuteChanged();
            this.CmdInstallDbUpdate.RaiseCanExecuteChanged();
            this.CmdDownloadRVS15Db.RaiseCanExecuteChanged();
            this.CmdCancelDownload.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Zu anderem View navigieren.
        /// </summary>
        /// <param name="region"></param>
        /// <param name="view"></param>
        /// <returns></returns>
        private IRegionManager NavigateTo(string region, string view)
        {
            // Taken from the global service locator on first call rather than injected; the
            // instance is returned so the caller could use it further.
            if (rmgr == null)
                this.rmgr = ServiceLocator.Current.GetInstance<IRegionManager>();

            rmgr.RequestNavigate(region, view);
            return rmgr;
        }


        #region Nachricht an angezeigtes ViewModel

        /// <summary>
        /// Nachricht in die Statuszeile dar im MainWindow angezeigt wird.
        /// </summary>
        public SetMessageEventArgs Message
        {
            get { return this._Message; }
            set
            {
                SetProperty(ref _Message, value);
                // Setting Message changes the bound status value, but unlike ShowMessage it does
                // not publish the event. It is logged only when the args request it, and a null
                // value would fail at LogMessage.
                if (_Message.LogMessage)
                    log?.Information(LogItem.Create("{@SetMessageEventArgs}", this._Message));
            }
        }

        #endregion // Nachricht

        #region Befehle

        #region UpdateFromLocal
        /// <summary>
        /// Zip-File auswählen.<br/>
        /// Öffnen.<br/>
        /// Auslesen.<br/>
        /// Öffnen.<br/>
        /// Entpacken.<br/>
        /// Kopieren.<br/>
        /// </summary>
        public RelayCommand CmdUpdateFromLocalCommand
        {
            get
            {
                // Built once on first access and then reused, so RaiseCanExecuteChanged reaches
                // the same instance the view bound to.
                if (this._UpdateFromLocalCommand == null)
                {
                    this._UpdateFromLocalCommand = new RelayCommand(
                        () => this.ExecuteUpdateFromLocalClick(),
                        () => this.CanExecuteUpdateFromLocal()
                        );
                }
                return this._UpdateFromLocalCommand;
            }
        }
        private RelayCommand _UpdateFromLocalCommand;


        /// <summary>
        /// Besides answering, this predicate keeps IsLocalInstallEnabled in step: false while a
        /// download is running, true when allowed. On a Fehler result it returns false without
        /// touching the flag, so the flag keeps its previous value.
        /// </summary>
        private bool CanExecuteUpdateFromLocal()
        {
            if (this.DownloadVm.IsProgressVisible)
            {
                this.IsLocalInstallEnabled = false;
                return false;
            }
            if (this.DbInfo.RequiredAction == DbUpdateInfo.DbUpdateActionEnum.Fehler) return false;
            this.IsLocalInstallEnabled = true;
            return true;
        }

        private void ExecuteUpdateFromLocalClick()
        {
            // After an interrupted download the user is asked first; answering No ends the command
            // and leaves the partial download untouched.
            if (this.DbInfo.DownloadStrategy == DbUpdateInfo.DbDownloadStrategyEnum.Download_ist_unterbrochen)
            {
                if (MessageBoxService.ShowWithCustomButton("Das letzte Herunterladen wurde abgebrochen.\nSoll die RVS17 Aktualisierung von einer lokalen Datei trotzdem durchgeführt werden?",
                    MessageCaption, MessageButton.YesNo, MessageImage.Question,
                    "Ok", "Aktualisierung fortsetzen", "Aktualisierung beenden",
                    "Abbrechen") == MessageResult.No) return;
            }

            // The shared dialog is reconfigured on every use, because the unpack command sets a
            // different filter on the same instance.
            ofd.DefaultExt = "zip"; // Default file extension
            ofd.Filter = "RVS Update(*.zip)|*.zip"; // Filter files by extension
            this.ofd.Multiselect = false;
            this.ofd.FileName = "";
            // A cancelled or failed dialog returns false and ends the command.
            if (dlg.ShowOpenFileDialog(ofd) == false) return;

            /// ab hier wird auf die Daten im Verzeichnis zugegriffen.
            var updateFilename = this.ofd.FileName;
            // From here the flow continues in InstallFromLocal, the same path the downloaded
            // archive takes.
            this.InstallFromLocal(updateFilename, true);
        }

        /// <summary>
        /// The order is: backup checks and worker arguments first, then a fresh info load for the
        /// confirmation text, then the modal worker, and finally another reload so the buttons
        /// reflect the outcome.
        /// </summary>
        private void InstallFromLocal(string fn, bool isFromLocal)
        {

            // A null result means the user was stopped or declined, and nothing else happens.
            UpdateRVS15LocalArgs args = this.GetUpdatePassword(fn);
            if (args == null) return;
            // Both the view and the worker are resolved on each call, the view by its registration
            // name.
            var mv = ServiceLocator.Current.GetInstance<IModalProgessWorkerView>("ModalProgessView");

            // aktualisierung dauert zwischen 1 und 3 Minuten je nach menge der GBIBs
            var worker = ServiceLocator.Current.GetInstance<UpdateRVS15FromLocal>();

            // The info is reloaded so the confirmation shows current versions. This assignment
            // also resets the buttons and clears the message.
            this.DbInfo = DbUpdateInfoServices.GetUpdateInfo();
            string tmp = "Aktualiserungspaket:" + this.DbInfo.RemoteVersion.Version.ToString();
            // With an installed 7.2.3 and a package 7.3.0, the text reads "Installierte Version:
            // 7.2.3", then "Aktualiserungspaket:7.3.0", then the question; any answer except Yes
            // ends the install.
            MessageResult result = MessageBoxService.Show(
                   string.Concat("Installierte Version: " + this.LocalVersion.Version.ToString(), "\n", tmp,
                        "\nSoll die Aktualisierung der RVS Datenbanken durchgeführt werden?"),
                    "Lokale Aktualisierung",
                    MessageButton.YesNo, MessageImage.Question);

            if (result != MessageResult.Yes)
                return;

            // Both install paths are disabled while the worker runs. Only IsLocalInstallEnabled is
            // restored at the end; IsRemoteInstallEnabled returns when the install predicate is
            // next evaluated.
            this.IsRemoteInstallEnabled = false;
            this.IsLocalInstallEnabled = false;
            // Prepare Visuals
            worker.Title = "RVS Aktualisieren";
            worker.Headline = "Entpacken und aktualisieren der RVS Datenbanken...";

            worker.IsCancellable = true;
            worker.CloseOnComplete = true;

            // ShowDialog returns once the worker succeeds, is cancelled or fails. The args carry
            // the archive name, password, info and Reychsnummer built in GetUpdatePassword.
            var res = mv.ShowDialog(worker, args);
            switch (res.Result)
            {
                case CompletedState.Sucess:
                    // The worker's value becomes the remote version; the as cast yields null for
                    // any other type. A start request is published afterwards.
                    this.RemoteVersion = res.Value as RvsUpdate;

                    this.ev.GetEvent<RVSStartRequestEvent>().Publish(new Infrastructure.Events.RVSStartRequestEventArgs());


                    break;
                case CompletedState.Cancel:
                    this.ShowMessage(new SetMessageEventArgs(InfoTypes.ShowWarningMessage,
                       "Aktualisierung vom Benutzer abgebrochen."));
                    break;
                case CompletedState.Error:
                case CompletedState.Exception:
                    this.ShowMessage(new SetMessageEventArgs(InfoTypes.ShowErrorMessage,
                        res.Message));
                    break;
            }
            // Reloaded after every outcome, including cancel and error, so the buttons and
            // versions match what is now installed.
            this.DbInfo = DbUpdateInfoServices.GetUpdateInfo();
            this.IsLocalInstallEnabled = true;
        }

        /// <summary>
        /// Returns null after a hint or a refused confirmation, or otherwise the arguments for the
        /// update worker. A new installation skips both backup checks.
        /// </summary>
        private UpdateRVS15LocalArgs GetUpdatePassword(string updateFilename)
        {
            this.ShowMessage(new SetMessageEventArgs(InfoTypes.ShowInfoMessage, ""));
            if (this.DbInfo.RequiredAction == DbUpdateInfo.DbUpdateActionEnum.Inaktiv)
            {
                this.ShowMessage(new SetMessageEventArgs(InfoTypes.ShowHintMessage, "Bitte zuerst die RVS starten, damit die Aktualisierung der Datenbanken erfolgt."));
                return null;
            }

            if (this.DbInfo.RequiredAction != DbUpdateInfo.DbUpdateActionEnum.Neuinstallation)
            {

                // With no backup recorded, the user must confirm explicitly before the update can
                // go ahead.
                if (this.settings.LastBackup == null)
                {
                    if (MessageBoxService.Show("Die RVS Datenbank wurde noch nicht gesichert.\nSoll die Aktualisierung trotzdem durchgeführt werden?",
                        "Datenbank Aktualisierung", MessageButton.YesNo) != MessageResult.Yes)
                        return null; // Benutzer will noch sichern
                }
                else
                {
                    // gespeicherter Zeitstempel und neuer Zeitstempel müssen gleich sein
                    if (this.settings.LastBackup.RvsTimeStamp != FileService.GetLastUpdateTimestamp(this.settings.RvsDbFullPath))
                    {
                        // The timestamp stored with the last backup is compared with the database
                        // file's current timestamp. Any difference means the database changed
                        // after the backup, and the user must confirm again.
                        if (MessageBoxService.Show("Die RVS Datenbank wurde nach der letzten Sicherung geändert.\nSoll die Aktualisierung trotzdem durchgeführt werden?",
                            "Datenbank Aktualisierung", MessageButton.YesNo) != MessageResult.Yes)
                            return null;
                    }
                }
            }

            // The info instance is passed on to the worker, along with the Reychsnummer taken from
            // the settings.
            UpdateRVS15LocalArgs args = new UpdateRVS15LocalArgs
            {
                UpdateZipFilename = updateFilename,
                Password = "<update-password>",
                DbUpdateInfo = this.DbInfo,
                Reychsnummer = this.settings.Reych.Reychsnummer
            };
            return args;
        }

        private void NotifyUser(string message)
        {
            this.ShowMessage(new SetMessageEventArgs(InfoTypes.ShowErrorMessage, message));
            // The counter grows with every call over the lifetime of this instance. From the
            // fourth call on, the calling thread blocks for the larger of the count and 7 seconds;
            // for example, the 4th call waits 7 s and the 10th waits 10 s.
            this.passwordRetry += 1;
            if (this.passwordRetry > 3)
                Thread.Sleep(Math.Max(this.passwordRetry, 7) * 1000);
        }
        private int passwordRetry = 0;

        /// <summary>
        /// Returns true when the file's last write time equals the backup timestamp, meaning no
        /// change since the backup. It returns false when the two differ or when settings is null.
        /// </summary>
        private bool CheckRVS15DbModifiedAfterLastBackup()
        {
            if (this.settings == null) return false;

            FileInfo info = FileService.GetFileInfo(this.settings.RvsDbFullPath);
            if (info.LastWriteTime != this.settings.LastBackup.RvsTimeStamp)
                return false;
            return true;
        }
        #endregion // Update

        #region InstallDBUpdate

        public RelayCommand CmdInstallDbUpdate
        {
            get
            {
                // Created once through ?? and reused afterwards.
                this._InstallDbUpdate = this._InstallDbUpdate ?? new RelayCommand(() => this.ExecuteInstallDbUpdate(), () =>
                    this.CanExecuteCmdInstallDbUpdate());
                return this._InstallDbUpdate;
            }
        }

        private RelayCommand _InstallDbUpdate;

        private bool CanExecuteCmdInstallDbUpdate()
        {
            if (CommonConstants.IsDesignMode) return false;
            // Every evaluation of this predicate recomputes IsRemoteInstallEnabled and may publish
            // a warning, so a CanExecute query can change the status line.
            this.SetVersionInstallEnabled();

            return this.IsRemoteInstallEnabled;
        }

        /// <summary>
        /// Bindable enable flags for the view; they are written by the command predicates and by
        /// InstallFromLocal.
        /// </summary>
        public bool IsLocalInstallEnabled { get { return this._IsLocalInstallEnabled; } set { SetProperty(ref _IsLocalInstallEnabled, value); } }
        public bool IsDownloadEnabled { get { return this._IsDownloadEnabled; } set { SetProperty(ref _IsDownloadEnabled, value); } }
        public bool IsRemoteInstallEnabled { get { return this._IsRemoteInstallEnabled; } set { SetProperty(ref _IsRemoteInstallEnabled, value); } }
        private bool _IsLocalInstallEnabled;
        private bool _IsDownloadEnabled;
        private bool _IsRemoteInstallEnabled;
        private DownloadViewModel _DownloadVm;
        /// <summary>
        /// IsProgressVisible on this model also serves as the "download running" flag that the
        /// cancel and local-install predicates read.
        /// </summary>
        public DownloadViewModel DownloadVm { get { return this._DownloadVm; } set { SetProperty(ref _DownloadVm, value); } }

        /// <summary>
        /// sets IsRemoteInstallEnabled based on Version of remote and installed RVS
        /// </summary>
        private void SetVersionInstallEnabled()
        {
            if (CommonConstants.IsDesignMode) return;

            // Rule: a package at or above 7.3.0 needs an installed version of at least 7.2.3.
            Version currentVersion = new Version("7.3.0");
            Version minRequiredVersion = new Version("7.2.3");
            // Ownership is checked first; without it nothing else is evaluated and the warning is
            // published.
            if (!this.settings.DoIHaveDbOwnership())
            {
                this.IsRemoteInstallEnabled = false;
                this.ShowMessage(new SetMessageEventArgs(InfoTypes.ShowWarningMessage, "Die RVS Datenbanken wurden weitergeben. Aktualisierung nicht möglich."));
                return;
            }

            if (this.DbInfo == null)
            {
                this.log.Warning(LogItem.Create("dbinfo == null"));
                this.IsRemoteInstallEnabled = false;
                return;
            }

            // Only the Installation strategy can leave remote install enabled; every other
            // strategy disables it.
            switch (this.DbInfo.DownloadStrategy)
            {
                case DbUpdateInfo.DbDownloadStrategyEnum.Kein_DB_Update:
                    // weil wir entweder nicht die berechtigung haben das DB-Update zu machen
                    // oder einen Internetzugang
                    this.IsRemoteInstallEnabled = false;
                    return;
                case DbUpdateInfo.DbDownloadStrategyEnum.Download:
                    this.IsRemoteInstallEnabled = false;
                    return;
                case DbUpdateInfo.DbDownloadStrategyEnum.Installation:

                    // Enabled first, so the checks below only need to switch it off. A new
                    // installation returns with it enabled and skips the version comparisons.
                    this.IsRemoteInstallEnabled = true;

                    // DB ist registriert aber Datenbanken sind nicht vorhanden => RVS wurde nie ausgeführt --> nur neu install möglich
                    if (DbInfo.RequiredAction == DbUpdateInfo.DbUpdateActionEnum.Neuinstallation)
                    {
                        ShowMessage(new SetMessageEventArgs(InfoTypes.ShowWarningMessage, string.Format("Neuinstallation für das Reych {0}",
                            this.settings.Reych.Reychsnummer)));
                        return;
                    }

                    // Example: a remote 7.3.0 with an installed 7.2.2 is blocked, while an
                    // installed 7.2.3 passes. A remote 7.2.9 does not fall under this rule at all.
                    if ((this.DbInfo.RemoteVersion.Version >= currentVersion) && (this.DbInfo.InstalledVersion.Version < minRequiredVersion))
                    {
                        this.IsRemoteInstallEnabled = false;
                        this.ShowMessage(new SetMessageEventArgs(InfoTypes.ShowWarningMessage,
                            "Um auf dieses Version zu aktualisieren muss mindestens Version 7.2.3 installiert sein."));
                        return;
                    }

                    // Example: a remote 7.3.0 against an installed 7.3.0 is disabled, while
                    // against an installed 7.2.5 it stays enabled.
                    if (this.DbInfo.RemoteVersion.Version <= this.DbInfo.InstalledVersion.Version)
                    {
                        this.IsRemoteInstallEnabled = false;
                        this.ShowMessage(new SetMessageEventArgs(InfoTypes.ShowWarningMessage,
                            "Es ist bereits diese oder eine aktuellere Version installiert."));
                        return;
                    }
                    break;
                case DbUpdateInfo.DbDownloadStrategyEnum.NoRVS_ini:
                    // weil eine der zu importierenden Dateien nicht installiert ist
                    // deshalb keine Installation möglich
                    this.IsRemoteInstallEnabled = false;
                    return;
                case DbUpdateInfo.DbDownloadStrategyEnum.Download_ist_unterbrochen:
                    // weil der Download unterbrochen wurde
                    this.IsRemoteInstallEnabled = false;
                    return;
                default:
                    this.IsRemoteInstallEnabled = false;
                    break;
            }
        }

        private void ExecuteInstallDbUpdate()
        {
            // Installs the archive whose name the info records as downloaded, through the same
            // checks and worker as a picked file.
            this.InstallFromLocal(this.DbInfo.FnZipDownloaded, false);
        }

        #endregion // InstallDbUpdate

        #region ContinueDownload


        public RelayCommand CmdContinueDownload
        {
            get
            {
                if (this._CmdContinueDownload == null)
                {
                    this._CmdContinueDownload = new RelayCommand(
                        () => this.ExecuteCmdContinueDownload(),
                        () => this.CanExecuteCmdContinueDownload());
                }
                return this._CmdContinueDownload;
            }
        }

        private RelayCommand _CmdContinueDownload;


        private void ExecuteCmdContinueDownload()
        {
            // DoDownload returns right after starting the thread. This reload therefore reflects
            // the state at start, while the completion handler does its own reload when the
            // download ends.
            this.DoDownload();
            this.DbInfo = DbUpdateInfoServices.GetUpdateInfo();
        }

        /// <summary>
        /// Available only while the info reports an interrupted download.
        /// </summary>
        private bool CanExecuteCmdContinueDownload()
        {
            if (this.DbInfo.DownloadStrategy == DbUpdateInfo.DbDownloadStrategyEnum.Download_ist_unterbrochen)
                return true;
            return false;
        }


        #endregion // ContinueDownload

        #region CancelDownload
        public bool IsCancelVisible
        {
            // Bindable flag backed by _IsCancelVisible.
            get { return this._IsCancelVisible; }
            set
            { SetProperty(ref _IsCancelVisible, value); }
        }


        #endregion // CancelDownload

        #region Dowwnload BG

        /// <summary>
        /// Befehl zum Download RVS15 Daten im Hintergrund <br/>
        /// wird vom UI aufgerufen oder auch von einem anderen VM (als Commandstring) z.B. für einen InfoLink.
        /// </summary>
        public RelayCommand CmdDownloadRVS15Db
        {
            get
            {
                // Created once through ?? and reused, so the refresh calls reach the bound
                // instance.
                this._DownloadRVS15Db = this._DownloadRVS15Db ?? new RelayCommand(
                () => this.ExecuteDownloadBGClick(), () => this.CanDownloadRVS15DbExecute());
                return this._DownloadRVS15Db;
            }
        }

        private bool CanDownloadRVS15DbExecute()
        {
            // Returns true in design mode without touching DbInfo.
            if (CommonConstants.IsDesignMode)
                return true;

            if (DbInfo.RequiredAction == DbUpdateInfo.DbUpdateActionEnum.Fehler)
                return false;

            // Otherwise enabled only for the Download strategy, unless the info reports Fehler.
            if (DbInfo.DownloadStrategy == DbUpdateInfo.DbDownloadStrategyEnum.Download)
                return true;
            return false;
        }


        /// <summary>
        /// Entpackt eine Reychsaktualisierung (zip) und stellt sie für RVS bereit.
        /// </summary>
        public RelayCommand CmdUnPackZipFromAvs
        {
            get
            {
                // No predicate is passed to this command.
                this._UnPackZipFromAvs = this._UnPackZipFromAvs ?? new RelayCommand(
                () => this.ExecuteUnpackZipFromAvs());
                return this._UnPackZipFromAvs;
            }
        }

        /// <summary>
        /// Achtung GEFÄHRLICH, hier kann man Daten ohne überprüfung importieren
        /// </summary>
        private void ExecuteUnpackZipFromAvs()
        {
            // Flow: pick the archive, ask for its password, run ImportFromAvs into AvsUnzipPath,
            // then reload the info on success.
            ofd.DefaultExt = "zip"; // Default file extension
            ofd.Filter = "Reychsaktualisierung(*.zip)|*.zip"; // Filter files by extension
            this.ofd.Multiselect = false;
            this.ofd.FileName = "";
            if (dlg.ShowOpenFileDialog(ofd) == false) return;

            /// ab hier wird auf die Daten im Verzeichnis zugegriffen.
            var updateFilename = this.ofd.FileName;

            var notification = new PasswordPromptNotification { PasswordTitle = "Reychsaktualisierung" };
            var confirmation = ServiceLocator.Current.GetInstance<IModalProgressView<PasswordPromptNotification, PasswordPromptConfirmation>>("PasswordPromptView").ShowDialog(notification);
            // An Error result from the prompt counts as a wrong password through NotifyUser, which
            // may block for a while. Any other non-success result, such as a cancel, ends silently
            // below.
            if (confirmation.Result == CompletedState.Error)
            {
                this.NotifyUser("Passwort falsch");
                return;
            }

            if (confirmation.Result != CompletedState.Sucess) return;

            var mv = ServiceLocator.Current.GetInstance<IModalProgessWorkerView>("ModalProgessView");

            // aktualisierung dauert zwischen 1 und 3 Minuten je nach menge der GBIBs
            var worker = ServiceLocator.Current.GetInstance<ImportFromAvs>();

            // Prepare Worker
            worker.Title = "Reychsaktualisierung";
            worker.Headline = "Entpacken und bereitstellen für RVS...";

            worker.IsCancellable = true;
            worker.CloseOnComplete = true;

            // The password comes from the prompt here, whereas the install path takes it from
            // GetUpdatePassword.
            ImportFromAvsArgs args = new ImportFromAvsArgs
            {
                Password = confirmation.Password,
                AvsFilename = this.ofd.FileName,
                AvsTargetPath = this.settings.AvsUnzipPath
            };
            var res = mv.ShowDialog(worker, args);
            this.log.Information(LogItem.Create("Import Result: {@ModalProgessDialogResult}", res));
            // The info is reloaded only on success; the commands are re-queried in every case.
            if (res.Result == CompletedState.Sucess)
            {
                this.DbInfo = DbUpdateInfoServices.GetUpdateInfo();
            }
            this.CmdDownloadRVS15Db.RaiseCanExecuteChanged();
            this.CmdUpdateFromLocalCommand.RaiseCanExecuteChanged();

        }


        private void ExecuteDownloadBGClick()
        {
            // Reloads first, so the decision uses the current state. Only the Download strategy
            // starts a download; every other strategy does nothing.
            this.DbInfo = DbUpdateInfoServices.GetUpdateInfo();
            switch (this.DbInfo.DownloadStrategy)
            {
                case DbUpdateInfo.DbDownloadStrategyEnum.Kein_DB_Update:
                    return;
                case DbUpdateInfo.DbDownloadStrategyEnum.Download:
                    this.DoDownload();
                    break;
                case DbUpdateInfo.DbDownloadStrategyEnum.Installation:
                case DbUpdateInfo.DbDownloadStrategyEnum.NoRVS_ini:
                case DbUpdateInfo.DbDownloadStrategyEnum.Download_ist_unterbrochen:
                default:
                    break;
            }
        }


        public RelayCommand CmdCancelDownload
        {
            get
            {
                if (this._CmdCancelDownload == null)
                {
                    this._CmdCancelDownload = new RelayCommand(
                        () => this.ExecuteCmdCancelDownload(),
                        () => this.CanExecuteCmdCancelDownload());
                }
                return this._CmdCancelDownload;
            }
        }

        private void ExecuteCmdCancelDownload()
        {
            // The user is asked twice: first whether to cancel, then whether to delete the partial
            // data, with No as the default.
            var res = MessageBoxService.Show("Soll das Herunterladen wirklich abgebrochen werden?",
                "RVS DB Aktualisierung", MessageButton.YesNo, MessageImage.Question);
            if (res == MessageResult.Yes)
            {
                // Without a token source, either because no download was started or because one
                // has already completed, nothing is cancelled and the second question is skipped.
                if (this.tokenSource != null)
                {
                    // Cancel only signals the token that was passed to DownloadFile; this method
                    // does not wait for the thread.
                    this.tokenSource.Cancel();

                    res = MessageBoxService.Show("Soll die teilweise heruntergeladene Aktualisierung gelöscht werden?", "RVS DB Aktualisierung",
                        MessageButton.YesNo, MessageImage.Question, MessageResult.No);
                    if (res == MessageResult.Yes)
                    {
                        // Deleting the partial data is left to the download service, which
                        // receives the current info.
                        this.rvsDownload.RemovePartialDownload(this.DbInfo);
                    }
                }
            }
            // Reloaded and re-queried whatever the user answered.
            this.DbInfo = DbUpdateInfoServices.GetUpdateInfo();

            this.CmdInstallDbUpdate.RaiseCanExecuteChanged();
            this.CmdCancelDownload.RaiseCanExecuteChanged();
            this.CmdContinueDownload.RaiseCanExecuteChanged();
            this.CmdUpdateFromLocalCommand.RaiseCanExecuteChanged();

        }

        private bool CanExecuteCmdCancelDownload()
        {
            // True exactly while progress is shown: DoDownload sets this flag and
            // RvsDownload_Completed clears it.
            if (this.DownloadVm.IsProgressVisible == true)
                return true;
            else return false;
        }

        #region Backgroundthreads

        #region Rvs17 Backup and Restore

        private RelayCommand _DownloadRVS15Db;
        private RelayCommand _UnPackZipFromAvs;

        #endregion // Backup/Restore

        #region RVS17 Download
        /// <summary>
        /// Holds the completed file name. It is set on success and emptied on cancel, on error and
        /// at each start.
        /// </summary>
        private string nameOfDownloadFile = String.Empty;

        bool _IsCancelVisible;
        /// <summary>
        /// Created fresh for each download in DoDownload and set to null by the completion handler;
        /// the cancel command checks it for null.
        /// </summary>
        private CancellationTokenSource tokenSource = null;
        /// <summary>
        /// Dispatcher of the thread that called DoDownload; both event handlers use it to run their
        /// updates there.
        /// </summary>
        private Dispatcher uiDispatcher;
        /// <summary>
        /// Holds the last started download thread.
        /// </summary>
        private Thread downloadThread = null;

        /// <summary>
        /// The last logged 20-percent bucket, in the range 0 to 5.
        /// </summary>
        private int lastPercent = 0;


        /// <summary>
        /// Download RVS-Daten im Hintergrund
        /// Download von Installationsdateien für RVS 1.5 und Aktualisierung.
        /// </summary>
        private void DoDownload()
        {
            // Must run on the UI thread, because the dispatcher captured below is what the event
            // handlers use to update the bound download model.
            this.nameOfDownloadFile = String.Empty;

            string path = this.settings.RvsCockpitDownloadPath;
            // Each run gets a fresh source, so an earlier cancellation does not affect a new
            // download.
            this.tokenSource = new CancellationTokenSource();
            this.uiDispatcher = Dispatcher.CurrentDispatcher;

            // The thread receives the token and the current info field and runs the download away
            // from the UI thread.
            this.downloadThread = new Thread(() =>
            {
                // download (selten blockieren... weil "Task t" im wrapper ist nicht übernommen wird)
                this.rvsDownload.DownloadFile(this.tokenSource.Token, this._DbInfo);
            });
            // Set before Start, so cancelling becomes possible and local install is blocked before
            // the first progress event arrives.
            this.DownloadVm.IsProgressVisible = true;
            this.downloadThread.Start();
            this.CmdCancelDownload.RaiseCanExecuteChanged();
            this.CmdUpdateFromLocalCommand.RaiseCanExecuteChanged();

            // The thread is already running when this box appears, so the download proceeds while
            // it is open.
            MessageBoxService.Show("Die Aktualisierung der RVS Datenbanken wird heruntergeladen.\nSobald der Vorgang abgeschlossen ist, können die Datenbanken installiert werden.");
        }
        #region Download Events RVS
        /// <summary>
        /// show progessbar and update progress
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RvsDownload_ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Progress is mapped to buckets: 0–19% gives 0, 45% gives 2, 100% gives 5. A log line
            // is written only when the bucket changes.
            var currentPercent = (int)(e.ProgressPercentage / 20.0f);
            if (this.lastPercent != currentPercent)
            {
                this.log.Information(LogItem.Create("{@DownloadProgressChangedEventArgs}", e));
                this.lastPercent = currentPercent;
            }

            try
            {
                // Invoke is synchronous, so the download thread waits until the UI has applied the
                // values. Any exception from the UI update or the dispatcher is caught and logged,
                // and the download thread keeps running.
                this.uiDispatcher.Invoke(() =>
                {
                    this.DownloadVm.Progress = e.ProgressPercentage;
                    // For example, 45 becomes 0.45 and is shown as about "45.00 %", with the exact
                    // form depending on the culture.
                    this.DownloadVm.Prozent = String.Format("{0:P2}", e.ProgressPercentage / 100f);
                    // Speed is formatted by FileSizeConverter and suffixed with "/Sec".
                    this.DownloadVm.Speed = FileSizeConverter.Format("2:fs", e.CurrentSpeed, null) + "/Sec";
                    // Example: 150 s is 2.5 min, shown as "ca. 2 Min."; exactly 60 s is not more
                    // than one minute, so it shows "ca. 60 Sek.".
                    if (e.TimeLeft.TotalMinutes > 1)
                        this.DownloadVm.RemainingTime = String.Format("ca. {0} Min.", (long)e.TimeLeft.TotalMinutes);
                    else
                        this.DownloadVm.RemainingTime = String.Format("ca. {0} Sek.", (long)e.TimeLeft.TotalSeconds);
                });

            }
            catch (Exception ex)
            {
                this.log.Error(ex, LogItem.Create("May happen") );
            }
        }


        /// <summary>
        /// Handle Completion of Download 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RvsDownload_Completed(object sender, DownloadCompletedEventArgs e)
        {
            // Everything after the log line runs on the UI dispatcher, in this order: hide
            // progress, reload info, drop the token, then report the outcome.
            this.log.Information(LogItem.Create("{@DownloadCompletedEventArgs}", e));
            this.uiDispatcher.Invoke(() =>
            {
                this.DownloadVm.IsProgressVisible = false;
                this.DbInfo = DbUpdateInfoServices.GetUpdateInfo();
                // After this the cancel command has no token left to signal.
                this.tokenSource = null;
                // Each outcome sets the bound Message and also publishes it to subscribers of
                // SetMessageEvent.
                switch (e.CompletionCode)
                {
                    case RvsCockpitDownloadFileCompletedEventArgs.CompletionCode.Sucess:
                        this.Message = new SetMessageEventArgs(InfoTypes.ShowHintMessage,
                            "Herunterladen der RVS17 Datenbank-Aktualisierung ist abgeschlossen und kann jetzt installiert werden.");
                        this.ev.GetEvent<SetMessageEvent>().Publish(this.Message);
                        // The file name is kept only on success.
                        this.nameOfDownloadFile = e.FileName;
                        break;
                    case RvsCockpitDownloadFileCompletedEventArgs.CompletionCode.Cancelled:
                        this.Message = new SetMessageEventArgs(InfoTypes.ShowHintMessage,
                            "Herunterladen der RVS17 Datenbank-Aktualisierung wurde abgebrochen.");
                        this.ev.GetEvent<SetMessageEvent>().Publish(this.Message);
                        this.nameOfDownloadFile = "";
                        break;

                    // Error and any unlisted code are both reported with the HTTP status.
                    case RvsCockpitDownloadFileCompletedEventArgs.CompletionCode.Error:
                    default:
                        this.Message = new SetMessageEventArgs(InfoTypes.ShowErrorMessage,
                            String.Format("Herunterladen der RVS17 Datenbank-Aktualisierung wurde mit Fehlern beendet. Statuscode={0}", e.HttpStatus));
                        this.ev.GetEvent<SetMessageEvent>().Publish(this.Message);
                        this.nameOfDownloadFile = "";
                        break;
                }
                // Predicates that depend on the download state are queried again now that progress
                // is hidden.
                this.CmdInstallDbUpdate.RaiseCanExecuteChanged();
                this.CmdCancelDownload.RaiseCanExecuteChanged();
                this.CmdUpdateFromLocalCommand.RaiseCanExecuteChanged();
            });

        }

        #endregion // Download Events RVS

        #endregion // RVS17 Download

        /// <summary>
        /// Backing field for the lazily created cancel command.
        /// </summary>
        private RelayCommand _CmdCancelDownload;


        #endregion // Backgroundthreads

        #endregion

        #endregion // Befehle

        #region Anzeigedaten bei Navigation
        /// <summary>
        /// Only logs; the data is refreshed through IsActive and NavigateSettingsEvent instead.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            this.log.Information(LogItem.Create("I was here"));
        }


        /// <summary>
        /// Returning true lets Prism reuse this instance for every navigation request to this view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }


        /// <summary>
        /// Nothing is saved or released when navigating away.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            return;
        }

        #endregion // Anzeigedaten bei Navigation

        #region Application
        /// <summary>
        /// Publiziert die Nachricht an alle ViewModel die auf diese über den Event abonniert haben.
        /// Hier im speziellen für den MainViewModel 
        /// </summary>
        /// <param name="msg"></param>
        private void ShowMessage(SetMessageEventArgs msg)
        {
            // Publishes without setting Message, so the tab's own bound message stays unchanged.
            ev.GetEvent<SetMessageEvent>().Publish(msg);
        }

        #endregion // Application



        #endregion Methods //
    }
}
