/*
 * Drives the status bar: it shows messages published through the event aggregator, the
 * installation type with the own instance's Rittername, and the progress of a cockpit download.
 * The constructor stores the services and subscribes to the events. The start event creates a
 * cancellation token and a background thread that builds the downloader and hooks its progress,
 * completion and resumability events. Progress callbacks from that thread reach the bound
 * properties through the dispatcher captured at start, and cancel or exit requests signal the
 * token and wait for the thread.
 */
using Infrastructure;
using Infrastructure.Events;
using LogServices;
using Prism.Events;
using Prism.Mvvm;
using RVSCockpit.DAL.Events;
using RVSCockpit.DAL.Services;
using SettingsService.Events;
using SettingsService.Interfaces;
using System;
using System.Linq;
using System.Threading;
using System.Windows;

namespace RVSCockpit.ViewModels.InfoAndMessage
{
    public class InfoAndMessageViewmodel : BindableBase
    {
        public InfoAndMessageViewmodel()
        {
        }
        IEventAggregator events;
        protected ISettingsManager settings;        
        ILogService log;
        IRegistryService registry;
        /// <summary>
        /// the dispatcher is necessary because a background thread is used for downloading files
        /// and this thread is not allowed to update the GUI
        /// </summary>
        System.Windows.Threading.Dispatcher uiDispatcher;
        /// <summary>
        /// Holds the last whole percentage sent to the UI so that fractional changes don't each
        /// cause a dispatcher call; it is reset to 0 when the thread starts.
        /// </summary>
        int lastPercent = 0;
        /// <summary>
        /// Stays null until the first download starts, and CancelDownload uses that to tell whether
        /// there is anything to cancel.
        /// </summary>
        CancellationTokenSource tokenSource= null;
        Thread downloadThread;

        public InfoAndMessageViewmodel(IEventAggregator _ev, ISettingsManager _set, ILogService _log, IRegistryService _reg)
        {
            events = _ev;
            settings = _set;
            log = _log;
            registry = _reg;

            // Set message
            events.GetEvent<SetMessageEvent>().Subscribe(OnSetMessage, ThreadOption.UIThread);
            events.GetEvent<ShowUserEvent>().Subscribe(OnShowUser, ThreadOption.UIThread);

            // Settings updated
            events.GetEvent<SettingsUpdatedEvent>().Subscribe((args) =>
            {
                this.settings = args.Settings;
                this.RaisePropertyChanged(nameof(LoggedInInfo));
            }, ThreadOption.UIThread);
            InfoType = InfoTypes.Info;
            InfoText = "";
            IsIndeterminate = true;
            // The null-conditional chain leaves the name empty when no Reych or own instance is
            // configured, so Sbay with neither yields "Sbay()".
            string reychsName = (settings.Reych?.MyInstance?.Rittername);
            loggedInInfo = $"{registry.InstallationType}({reychsName})";
            events.GetEvent<RvsCockpitDownloadStartEvent>().Subscribe((args) =>
            {
                // Each start drops the previous token and thread references and begins with a
                // determinate, visible progress bar.
                tokenSource = null;              
                downloadThread = null;
                tokenSource = new CancellationTokenSource();
                this.IsProgressVisible = true;
                this.IsIndeterminate = false;

                // Captured here because this handler runs on the UI thread, so CurrentDispatcher
                // is the UI dispatcher that the progress handler needs later.
                uiDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
                downloadThread = new Thread(()=>
                {
                    lastPercent = 0;                  
                    var downloader = new DAL.WebServices.DownloadRvsCockpit(log, settings);
                    downloader.ProgressChanged += RestartableDownload_ProgressChanged;
                    downloader.Completed += RestartableDownload_Completed;
                    downloader.ResumablityChanged += RestartableDownload_ResumablityChanged;
                    downloader.DownloadFile(tokenSource.Token, args.VersionInfo);
                });              
                downloadThread.Start();
                Thread.Sleep(1);
            }, ThreadOption.UIThread);
            // Subscribed without a thread option, so it runs on the publisher's thread; the
            // download is cancelled only when the exit arguments have Cancel set to true.
            events.GetEvent<ExitAppEvent>().Subscribe((args) =>
            {
                if(args.Cancel == true)
                CancelDownload();
            });
            events.GetEvent<RvsCockpitDownloadCancelEvent>().Subscribe(() =>
            {
                CancelDownload();
            }, ThreadOption.UIThread);
        }

        /// <summary>
        /// Does nothing before the first download start. Otherwise it signals the token, blocks
        /// until the download thread ends, and then hides the progress bar.
        /// </summary>
        private void CancelDownload()
        {
            if (tokenSource != null)
            {
                tokenSource.Cancel();
                downloadThread.Join();
                IsProgressVisible = false;
            }
        }

        private void RestartableDownload_ResumablityChanged(object sender, DAL.WebServices.DownloadStatusChangedEventArgs e)
        {
            log.Information(LogItem.Create($"Resume Download supported: {e.ResumeSupported}"));
        }

        /// <summary>
        /// Passes the downloader's completion code on to other subscribers through
        /// RvsCockpitDownloadFileCompletedEvent and hides the progress bar.
        /// </summary>
        private void RestartableDownload_Completed(object sender, DAL.WebServices.DownloadCompletedEventArgs e)
        {
            events.GetEvent<RvsCockpitDownloadFileCompletedEvent>().Publish(new RvsCockpitDownloadFileCompletedEventArgs(e.CompletionCode));
            IsProgressVisible = false;
        }

        /// <summary>
        /// Truncates the percentage to a whole number and updates the UI only when that number
        /// changes: 42.3 and 42.9 both give 42, so only the first one updates, and 43.1 updates
        /// again. The tooltip divides by 100 for the P2 format, so 42.3 shows as 42.30 % in the
        /// current culture. A remaining time of 3 minutes 7 seconds reads 03:07, and one of 1 hour
        /// 15 minutes 7 seconds reads 75:07.
        /// </summary>
        private void RestartableDownload_ProgressChanged(object sender, DAL.WebServices.DownloadProgressChangedEventArgs e)
        {
            int iPercent = (int)e.ProgressPercentage;
            if ( lastPercent != iPercent)
            {
                lastPercent = iPercent;
                uiDispatcher.Invoke(() =>
                {
                    this.Progress = e.ProgressPercentage;
                    string restdauer = $"{(int)e.TimeLeft.TotalMinutes:D2}:{e.TimeLeft.Seconds:D2}";
                    this.ProgressToolTip = $"{e.ProgressPercentage/100f:P2}, Restdauer {restdauer} ";
                });
            }
        }

        private void OnShowUser(ShowUserEventArgs obj)
        {
            this.RaisePropertyChanged(nameof(this.LoggedInInfo));
        }

        /// <summary>
        /// Error messages also play the system Hand sound, and the arguments are passed to the log
        /// only when LogMessage is true.
        /// </summary>
        private void OnSetMessage(SetMessageEventArgs obj)
        {
            InfoText = obj.Message;
            InfoType = obj.Type;
            if (obj.LogMessage == true)
                log.Information(LogItem.Create("{@SetMessageEventArgs}", obj));
            if (obj.Type == InfoTypes.Error)
                System.Media.SystemSounds.Hand.Play();
        }

        InfoTypes _InfoType;
        public InfoTypes InfoType
        {
            get => _InfoType;
            set => SetProperty(ref _InfoType, value);
        }

        string infoText;
        public string InfoText
        {
            get => infoText;
            set
            {
                SetProperty(ref infoText, value);
            }

        }

        public bool IsLoggedIn { get { return true; } }

        internal string loggedInInfo;
       
        /// <summary>
        /// Rebuilt on every read from the current settings and registry, in the same form as the
        /// constructor's loggedInInfo, for example ServerRR(Burckhardia); without services, as in
        /// the designer, loggedInInfo itself.
        /// </summary>
        public string LoggedInInfo
        {
            get {
                if (settings == null || registry == null) return loggedInInfo;
                string rittername = this.settings.Reych?.MyInstance?.Rittername;
                string result = $"{registry.InstallationType}({rittername})";
                return result;
            }
          
        }

        bool _IsIndeterminate;
        //visualisiert, ob der Prozessbalken für einen bestimmbaren oder einen unbestimmbaren Vorgang steht
        public bool IsIndeterminate
        {
            get { return _IsIndeterminate; }
            set { SetProperty(ref _IsIndeterminate, value); }
        }

        double _Progress;

        public double Progress
        {
            get { return _Progress; }
            // Values above 100 are stored as 100, so 100.4 shows as 100; lower values, negatives
            // included, pass through unchanged.
            set { SetProperty(ref _Progress, value > 100 ? 100 : value); }
        }

        bool _IsProgressVisible;

        public bool IsProgressVisible
        {
            get { return _IsProgressVisible; }
            set { SetProperty(ref _IsProgressVisible, value); }
        }

        string _ProgressToolTip;

        public string ProgressToolTip
        {
            get { return _ProgressToolTip; }
            set { SetProperty(ref _ProgressToolTip, value); }

        }
    }
}
