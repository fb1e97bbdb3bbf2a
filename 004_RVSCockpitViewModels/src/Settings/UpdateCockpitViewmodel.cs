/*
 * Settings tab that checks for a newer cockpit version, downloads its installer in the background
 * and launches it. The full constructor wires the downloader's progress and completion events,
 * reads the initial version info and follows internet status and application exit events.
 * Activating the tab reloads version info and installation status, refreshes the commands and
 * offers to install a ready download. DoDownload starts a background thread with a new
 * cancellation token and captures the calling thread's dispatcher, which the progress and
 * completion handlers then use to update DownloadVm; completion records the downloaded file name
 * that enables installing. The token, the thread, the dispatcher and the file name are state that
 * these steps hand to each other.
 */
using Infrastructure.DialogServices;
using Infrastructure.DialogServices.MessageBox;
using Infrastructure.Events;
using Infrastructure.FileServices;
using Infrastructure.Services;
using LogServices;
using Prism;
using Prism.Events;
using RVSCockpit.DAL.WebServices;
using SettingsService.Interfaces;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using Infrastructure.Constants;
using RVSCockpit.DAL.Events;
using RVSCockpit.Models.CockpitVersion;
using RVSCockpit.ViewModels.Properties;
using RVSCockpit.ViewModels.Services;

namespace RVSCockpit.ViewModels.Settings
{
    public class UpdateCockpitViewmodel : TabBaseViewmodel, IActiveAware
    {
        #region props

        protected ISettingsManager settings;
        private ILogService log;
        private IEventAggregator events;
        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event EventHandler IsActiveChanged = (s, e) => { };
        private IRegistryService registry;
        private IDownloadRvs<VersionInfo> downloadCockpit;
        private CancellationTokenSource tokenSource;
        private Thread downloadThread;
        #endregion

        /// <summary>
        /// Sets only the header; every service field stays null, and the design subclass runs this
        /// constructor.
        /// </summary>
        public UpdateCockpitViewmodel()
        {
            this.Header = Resources.TabHeaderRVSDownload;
        }
        public UpdateCockpitViewmodel(ILogService _log, ISettingsManager _setServ, IEventAggregator _events, IRegistryService _reg,
            IDownloadRvs<VersionInfo> _download, DownloadViewModel _dvm) : this()
        {
            log = _log;
            settings = _setServ;
            events = _events;
            registry = _reg;
            // The field is set directly, so no change notification is raised during construction.
            _DownloadVm = _dvm;

            downloadCockpit = _download;
            downloadCockpit.Completed += DownloadCockpit_Completed;
            downloadCockpit.ProgressChanged += DownloadCockpit_ProgressChanged;

            // Fields are set directly here as well; from then on the subscription below keeps the
            // internet flag current.
            _VersionInfo = CockpitUpdateInfo.GetUpdateInfo(registry.InstallationType, settings.UpgradeBaseUri);
            _IsInternetAvailable = NetworkStatus.IsAvailable;
            events.GetEvent<InternetStatusChangedEvent>().Subscribe((args) =>
            {
                IsInternetAvailable = args.IsActive;
            });
            // Cancels only when a download was started and has not completed yet, since completion
            // sets tokenSource to null; the handler runs on the UI thread.
            events.GetEvent<ExitAppEvent>().Subscribe(arg =>
            {
                if (tokenSource != null && downloadThread != null)
                {
                    tokenSource.Cancel();
                }
            }, ThreadOption.UIThread);
        }
        /// <summary>
        /// Captured in DoDownload and used by both download handlers, so download events can only
        /// be handled after a download was started from this view model.
        /// </summary>
        private Dispatcher uiDispatcher;
        #region IsActive
        private bool isActive;
        public bool IsActive
        {
            get => isActive;
            set
            {
                isActive = value;
                
                // let the wpf designer do his thing. With Window.Activated sometimes the wpf designer is cought in this if
                if (CommonConstants.IsDesignMode)
                    return;

                // Only activation does work; deactivation just logs.
                if (isActive)
                {
                    // Version info is reloaded on every activation. When no update exists or it
                    // has no upgrade URL, the setter returns here, so status, file name and
                    // commands stay as they were and nothing is logged.
                    Version = CockpitUpdateInfo.GetUpdateInfo(registry.InstallationType, settings.UpgradeBaseUri);
                    if (Version.StatusCode == VersionInfo.VersionInfoStatus.NoUpdateAvailable ||
                        string.IsNullOrEmpty(Version.NextVersion.UpgradeUrl))
                        return;
                    InstallStatus = CockpitUpdateInfo.GetInstallationStatus(Version);
                    // If this file already exists and the status is ReadyToInstall, installing is
                    // enabled without a new download.
                    nameOfDownloadFile = downloadCockpit.GetDownloadFilename(Version);
                    CmdInstallRVS.RaiseCanExecuteChanged();
                    CmdDownloadRvs.RaiseCanExecuteChanged();
                    CmdContinueDownload.RaiseCanExecuteChanged();
                    CmdCancelDownload.RaiseCanExecuteChanged();

                    // The prompt appears only when the status is ReadyToInstall and the downloaded
                    // file exists; answering Yes runs the install command.
                    if (this.InstallStatus == CockpitUpdateInfo.InstallationStatus.ReadyToInstall && this.CanExecuteInstallRVS())
                    {
                        var answer = MessageBoxService.Show("Eine Aktualisierung für RVS-Cockpit ist bereit zur Installation.\n" +
                                                            "Soll die Aktualisierung installiert werden?", "Aktualisierung", MessageButton.YesNo, MessageImage.Question);
                        if (answer == MessageResult.Yes)
                        {
                            this.CmdInstallRVS.Execute();
                        }
                    }

                }

                log.Information(LogItem.Create($"Download Cockpit IsActive={value}"));
            }
        }
        #endregion IsActive

        #region CmdDownloadRvs
        RelayCommand _DownloadRvs;
        public RelayCommand CmdDownloadRvs
        {
            get { return _DownloadRvs ?? (_DownloadRvs = new RelayCommand(ExecuteDownloadRvs, CanExecuteDownloadRvs)); }
        }
        private void ExecuteDownloadRvs()
        {
            this.DoDownload();
        }
        private void DoDownload()
        {
            // A download that is still running is neither started twice nor loses its token.
            if (downloadThread != null && downloadThread.IsAlive)
                return;
            // Cleared so installing stays disabled until a completed download sets the name again.
            nameOfDownloadFile = string.Empty;
            var downloadDir = settings.RvsCockpitDownloadPath;
            tokenSource = new CancellationTokenSource();
            // Dispatcher.CurrentDispatcher belongs to the calling thread, so this must run on the
            // UI thread for the handlers to reach the UI.
            uiDispatcher = Dispatcher.CurrentDispatcher;
            // The thread hands the downloader the token and the version info held in _VersionInfo.
            downloadThread = new Thread(() => { downloadCockpit.DownloadFile(tokenSource.Token, _VersionInfo); });
            this.DownloadVm.IsProgressVisible = true;
            // A background thread does not keep the process alive when the application exits.
            downloadThread.IsBackground = true;
            downloadThread.Start();
            MessageBoxService.Show("Die Aktualisierung für RVS-Cockpit wird heruntergeladen.\nSie werden benachrichtigt, wenn der Vorgang abgeschlossen ist.");
        }

        /// <summary>
        /// Occurs when a restartable file download is progressing.
        /// </summary>
        private void DownloadCockpit_ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // log only every 20% done
            int tmpPercent = (int)(e.ProgressPercentage / 20.0F);
            // Progress is bucketed by fifths: 45 % gives 2 and 61 % gives 3. lastPercent starts at
            // 0, so the first entry is logged at 20 %, then at 40, 60, 80 and 100.
            if (this.lastPercent != tmpPercent)
            {
                log.Information(LogItem.Create("{@DownloadProgressChangedEventArgs}", e));
                this.lastPercent = tmpPercent;
            }
            
            // because we are usually in a different tread, we need to call the updates to the UI through Dispatcher.Invoke
            try
            {
                this.uiDispatcher.Invoke(() =>
                {
                    DownloadVm.Progress = e.ProgressPercentage;
                    // P2 expects a fraction, so 25.15 becomes 0.2515 and is shown as 25.15 % in
                    // the current culture's notation.
                    DownloadVm.Prozent = string.Format("{0:P2}", (e.ProgressPercentage / 100.0F));
                    DownloadVm.Speed = FileSizeConverter.Format(e.CurrentSpeed) + "/Sec";
                    // Times over one minute are shown in whole, truncated minutes: 90 seconds
                    // gives ca. 1 Min., while 45 seconds gives ca. 45 Sek.
                    if (e.TimeLeft.TotalMinutes > 1)
                        DownloadVm.RemainingTime = string.Format("ca. {0} Min.", (long)e.TimeLeft.TotalMinutes);
                    else
                        DownloadVm.RemainingTime = string.Format("ca. {0} Sek.", (long)e.TimeLeft.TotalSeconds);
                });
            }
            catch (Exception ex)
            {
                // Any exception from Invoke, including one thrown inside the update, is only
                // logged, so the download thread keeps running.
                log.Error(ex, LogItem.Create("May happen"));
            }
        }

        /// <summary>
        /// Occurs when a restartable file download is completed.
        /// </summary>
        private void DownloadCockpit_Completed(object sender, DownloadCompletedEventArgs e)
        {
            log.Information(LogItem.Create("{@DownloadCompletedEventArgs}", e));
            // Raised on the download thread, so the UI is updated through the dispatcher.
            this.uiDispatcher.Invoke(() =>
            {
                DownloadVm.IsProgressVisible = false;
                // The status is recomputed for every completion code.
                InstallStatus = CockpitUpdateInfo.GetInstallationStatus(Version);

                // With the token gone, the exit handler no longer cancels, and the cancel
                // command's null-conditional call is skipped.
                tokenSource = null;

                // Only a successful completion records the file name; otherwise it stays empty
                // from DoDownload and installing remains disabled.
                if (e.CompletionCode == RvsCockpitDownloadFileCompletedEventArgs.CompletionCode.Fertig)
                {
                    MessageBoxService.Show("Herunterladen der RVS-Cockpit Aktualisierung ist abgeschlossen und kann jetzt installiert werden.");
                    nameOfDownloadFile = e.FileName;
                }

                // Needed explicitly because the InstallStatus setter does not refresh this
                // command, and the file name is set after that setter ran.
                CmdInstallRVS.RaiseCanExecuteChanged();
            });
        }


        /// <summary>
        /// Depends only on the internet flag; a second start while a download runs is stopped by
        /// the guard in DoDownload.
        /// </summary>
        private bool CanExecuteDownloadRvs()
        {
           
            return IsInternetAvailable;
        }

        #endregion CmdDownloadRvs

        #region CmdInstallRVS
        RelayCommand _InstallRVS;
        private string nameOfDownloadFile;
        private int lastPercent;

        public RelayCommand CmdInstallRVS
        {
            get { return _InstallRVS ?? (_InstallRVS = new RelayCommand(ExecuteInstallRVS, CanExecuteInstallRVS)); }
        }
        /// <summary>
        /// Installieren von RVS
        /// </summary>
        private void ExecuteInstallRVS()
        {
            // Installing is refused while an RVS17 process is running.
            if (FileService.IsProcessOpen("rvs17.exe", false, null))
            {
                MessageBoxService.Show("Bitte zuerst RVS17 schliessen.");
                return;
            }

            // Starts the downloaded file and then exits the application.
            Process.Start(nameOfDownloadFile);

            ExitApplicationService.ExitApplication(true);
        }

        private bool CanExecuteInstallRVS()
        {
            // In design mode the command is always enabled.
            if (CommonConstants.IsDesignMode)
                return true;
            if (string.IsNullOrEmpty(nameOfDownloadFile) || !FileService.Exists(nameOfDownloadFile))
            {
                // log is null-checked because the parameterless constructor leaves it unset.
                log?.Information(LogItem.Create("Download File " + nameOfDownloadFile + " does not exist."));
                return false;
            }

            // Besides an existing file, the status recomputed from Version must be ReadyToInstall.
            var installStatus = CockpitUpdateInfo.GetInstallationStatus(Version);
            log?.Information(LogItem.Create($"Installationstatus = {installStatus}"));
            if (installStatus != CockpitUpdateInfo.InstallationStatus.ReadyToInstall)
            {
                return false;
            }

            return true;
        }

        #endregion CmdInstallRVS

        #region CmdContinueDownload
        RelayCommand _ContinueDownload;

        public RelayCommand CmdContinueDownload
        {
            get { return _ContinueDownload ?? (_ContinueDownload = new RelayCommand(ExecuteContinueDownload, CanExecuteContinueDownload)); }
        }

        private void ExecuteContinueDownload()
        {
            this.DoDownload();
            this.InstallStatus = CockpitUpdateInfo.GetInstallationStatus(this.Version);
        }

        /// <summary>
        /// Always enabled; the thread guard in DoDownload prevents a second parallel download.
        /// </summary>
        private bool CanExecuteContinueDownload()
        {
            return true;
        }


        #endregion CmdContinueDownload

        #region CmdCancelDownload
        RelayCommand _CancelDownload;
        public RelayCommand CmdCancelDownload
        {
            get { return _CancelDownload ?? (_CancelDownload = new RelayCommand(ExecuteCancelDownload, CanExecuteCancelDownload)); }
        }
        private void ExecuteCancelDownload()
        {
            var msgResult = MessageBoxService.Show("Soll das Henuterladen wirklich abgebrochen werden?", "RVS-Cockpit Aktualisierung",
                                MessageButton.YesNo, MessageImage.Question);
            if (msgResult == MessageResult.Yes)
            {
                // tokenSource is null once a download has completed, so the call is skipped then.
                tokenSource?.Cancel();

                // This second question defaults to No.
                msgResult = MessageBoxService.Show("Soll die teilweise heruntergeladene RVS-Cockpit Aktualisierung gelöscht werden?", "RVS-Cockpit Aktualisierung",
                                    MessageButton.YesNo, MessageImage.Question, MessageResult.No);
                if (msgResult== MessageResult.Yes)
                    downloadCockpit.RemovePartialDownload(Version);
            }
            // The status is recomputed whatever the user answered.
            this.InstallStatus = CockpitUpdateInfo.GetInstallationStatus(this.Version);
            
        }
        private bool CanExecuteCancelDownload()
        {
            // True from the start of a download until its completion hides the progress.
            return DownloadVm.IsProgressVisible;
        }
        #endregion CmdCancelDownload

        #region Properties
        public bool ShowUpdateInfo
        {
            get
            {
                // The update info is shown only for a ready, partial or corrupt partial download,
                // and then only if the next version is flagged MustUpdate.
                switch (InstallStatus)
                {
                    case CockpitUpdateInfo.InstallationStatus.ReadyToInstall:
                    case CockpitUpdateInfo.InstallationStatus.ParitialDownload:
                    case CockpitUpdateInfo.InstallationStatus.PartialDownloadCorrupt:
                        return _VersionInfo.NextVersion.MustUpdate;
                    case CockpitUpdateInfo.InstallationStatus.ErrorRetrievingInfo:
                    case CockpitUpdateInfo.InstallationStatus.NoUpdateAvailable:
                    case CockpitUpdateInfo.InstallationStatus.NoUpdateChecked:
                    case CockpitUpdateInfo.InstallationStatus.Undefined:
                    default:
                        return false;
                }
            }
        }

        private CockpitUpdateInfo.InstallationStatus _InstallStatus;
        public CockpitUpdateInfo.InstallationStatus InstallStatus
        {
            get { return _InstallStatus; }
            set
            {
                // Notifications and command refreshes are raised on every assignment, even when
                // the value did not change.
                SetProperty(ref _InstallStatus, value);
                RaisePropertyChanged("ShowUpdateInfo");
                CmdCancelDownload.RaiseCanExecuteChanged();
                CmdContinueDownload.RaiseCanExecuteChanged();
                CmdDownloadRvs.RaiseCanExecuteChanged();
            }
        }


        private DownloadViewModel _DownloadVm;
        public DownloadViewModel DownloadVm
        {
            get { return _DownloadVm; }
            set { SetProperty(ref _DownloadVm, value); }
        }

        private bool _IsInternetAvailable;
        public bool IsInternetAvailable
        {
            get => _IsInternetAvailable;
            set
            {
                // RemoteVersion and IsDownloadAvailable depend on this flag, so both are
                // announced.
                SetProperty(ref _IsInternetAvailable, value);
                RaisePropertyChanged("RemoteVersion");
                RaisePropertyChanged("IsDownloadAvailable");
            }
        }

        /// <summary>
        /// Example: a newer version without a connection gives false.
        /// </summary>
        public bool IsDownloadAvailable => _VersionInfo.IsNewerVersionAvailable && _IsInternetAvailable;

        private VersionInfo _VersionInfo;
        public VersionInfo Version
        {
            get => _VersionInfo;
            set
            {
                // Announces every property derived from the version info.
                SetProperty(ref _VersionInfo, value);
                RaisePropertyChanged("IsDownloadAvailable");
                RaisePropertyChanged("InstalledVersion");
                RaisePropertyChanged("RemoteVersion");
                RaisePropertyChanged("ReleaseInfo");
            }
        }

        public string ReleaseInfo => _VersionInfo.ReleaseInfo;
        public string InstalledVersion => _VersionInfo.InstalledVersion;
        public string RemoteVersion
        {
            get
            {
                // Example: next version 2.1.0 with source X gives 2.1.0(Quelle: X); without a
                // connection a fixed text replaces the version.
                if (IsInternetAvailable)
                    return _VersionInfo.NextVersion.Value + "(Quelle: " + settings.DownloadSource.ToString() + ")";
                else
                    return "Keine Internetverbindung";
            }
        }
        #endregion Properties
    }
}
