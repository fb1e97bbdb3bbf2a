/*
 * Runs the update dialog. It shows version information and enables Download only when a newer
 * version is known and no download is running. It starts and tracks downloads through Prism events
 * instead of downloading itself. DownloadClicked sets a busy flag and publishes a start event
 * carrying the VersionInfo, and a completion event clears the flag. OnActivate reloads the version
 * info for the installation type, and the Version setter then refreshes the derived properties and
 * Download state.
 */
using Infrastructure.Constants;
using Infrastructure.DialogServices;
using Infrastructure.Events;
using Infrastructure.FrameworkDialogs;
using LogServices;
using Prism.Events;
using RVSCockpit.DAL.WebServices;
using RVSCockpit.Models.CockpitVersion;
using SettingsService.Interfaces;
using System;
using System.IO;
using System.Linq;
using static RVSCockpit.Models.CockpitVersion.VersionInfo;

namespace RVSCockpit.ViewModels.PopupOverlay
{
    public class UpdateRequiredViewmodel : UpdateRequiredViewmodelBase, IDialogAware
    {
        public UpdateRequiredViewmodel()
        {
        }
        public UpdateRequiredViewmodel(ILogService logging, IEventAggregator eventAgg, VersionInfo versionInfo, ISettingsManager settingsM, ISaveFileDialog saveFileDlg,
            IDialogService dialog, IRegistryService registr)
        {
            _version = versionInfo;
            reg = registr;
            // When the injected version info did not load OK, NextVersion is replaced by a
            // placeholder whose Value reads Download error, so bindings on NextVersion still have
            // an object to show.
            if (_version.StatusCode != VersionInfoStatus.OK)
            {
                _version.NextVersion = new VersionInfoNextVersion { Value = "Download error" };
            }

            settings = settingsM;
            saveFileDialog = saveFileDlg;
            ev = eventAgg;
            log = logging;
            this.dialog = dialog;
            OKButtonCommand = new RelayCommand(OkButtonClicked);
            DownloadCommand = new RelayCommand(DownloadClicked);
            // Enabling is recomputed inside a CanExecuteChanged handler rather than a CanExecute
            // predicate. IsDownLoadEnabled is updated each time RaiseCanExecuteChanged is called,
            // for example by the Version setter. Example: installed version set, status OK and a
            // newer version available gives true while idle and false while isDownloadInProgress
            // is set.
            DownloadCommand.CanExecuteChanged +=new EventHandler( (sender,e)=> {
                if (string.IsNullOrEmpty(Version.InstalledVersion) || (Version.StatusCode != VersionInfoStatus.OK) || !Version.IsNewerVersionAvailable)
                {
                    IsDownLoadEnabled = false;
                }
                else
                {
                    IsDownLoadEnabled = !isDownloadInProgress;
                }
                // SetProperty already notifies when the value changes. This extra notification
                // makes the view re-read the value even when it is unchanged.
                RaisePropertyChanged("IsDownLoadEnabled");
            });
            CancelCommand = new RelayCommand(OnCancelClicked);

            // Only clears the busy flag and logs the result code. Download becomes enabled again
            // on the next recomputation of IsDownLoadEnabled.
            ev.GetEvent<DAL.Events.RvsCockpitDownloadFileCompletedEvent>().Subscribe((args) =>
            {
                isDownloadInProgress = false;
                log.Information(LogItem.Create($"Download completed event arrived: Code= {args.Code}"));
            });
            OnActivate = (rc) =>
            {
                // The activation argument is ignored. Version info is fetched fresh from the
                // settings' upgrade base URI for the registry's installation type.
                Version = CockpitUpdateInfo.GetUpdateInfo(reg.InstallationType, settings.UpgradeBaseUri);
            };

        }

        #region IDialogAware Implementation (s.a. RZ28)

        public Action<object> FinishDialog { get; set; }
        public Action<object> OnActivate { get; set; }

        #endregion


        private ISettingsManager settings;
        private readonly ISaveFileDialog saveFileDialog;
        private readonly IDialogService dialog;
        private IEventAggregator ev;
        private ILogService log;
        private IRegistryService reg;
        private bool isDownloadInProgress = false;

        private void OkButtonClicked()
        {
            // OK and Cancel differ only in Confirmed, true here and false below.
            FinishDialog(new DialogConfirmation { Confirmed = true });
        }

        private void OnCancelClicked()
        {
            FinishDialog(new DialogConfirmation { Confirmed = false });
        }
        private void DownloadClicked()
        {
            log.Information(LogItem.Create($"Download Update from {Version.NextVersion.UpgradeUrl}"));
            // The flag is set before publishing, so a recomputation triggered while the start
            // event is handled already sees the download as running.
            isDownloadInProgress = true;

            ev.GetEvent<DAL.Events.RvsCockpitDownloadStartEvent>().Publish(new DAL.Events.RvsCockpitDownloadStartEventArgs(Version));
        }
    }

}
