/*
 * Runs one background job at a time on a BackgroundWorker and exposes its state to a progress
 * view: visibility, a determinate or indeterminate bar, a 0 to 100 progress value and a cancel
 * command. RunWorkHorseTask captures the calling thread's dispatcher, attaches the caller's work
 * and completion handlers, and starts the worker. On completion, the caller's handler runs on the
 * captured dispatcher, and then the busy, visible and cancelled flags are reset there. The log is
 * resolved from the service locator only when a locator is configured.
 */
using Infrastructure.DialogServices;
using LogServices;
using Prism.Events;
using Prism.Mvvm;
using RVSCockpit.DAL.Services;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RVSCockpit.ViewModels.ModalDialogs
{
    public class ModalProgressViewBase : BindableBase
    {
        private readonly ILogService log;
        private readonly IEventAggregator ev;
        public bool IsInprogress { get; set; }


        public ModalProgressViewBase()
        {
            IsInprogress = false;
            _IsIndeterminate = false;
            _IsVisible = false;
            _Progress = 0;
            _bw = null;

            // Without a configured locator, log stays null, and every log call in this class is
            // written with ?. so it is skipped.
            if (CommonServiceLocator.ServiceLocator.IsLocationProviderSet)
            {
                log = CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogService>();
                ev = CommonServiceLocator.ServiceLocator.Current.GetInstance<IEventAggregator>();
            }
        }


        public bool IsVisible
        {
            get
            {
                return _IsVisible;
            }
            set
            {
                SetProperty(ref _IsVisible, value);
            }
        }

        public bool IsIndeterminate
        {
            get
            {
                return _IsIndeterminate;
            }
            set
            {
                SetProperty(ref _IsIndeterminate, value);
            }
        }


        public IProgressWorker WorkHorse
        {
            get
            {
                return _WorkArg;
            }
            set
            {
                SetProperty(ref _WorkArg, value);
            }
        }

        public bool Cancelled { get; set; }


        public double Progress
        {
            get { return _Progress; }
            set
            {
                // Values above 100 are stored as 0, so 150 shows an empty bar while 100 stays 100.
                // Negative values are not clamped.
                SetProperty(ref _Progress, value > 100 ? 0 : value);
            }
        }

        public RelayCommand CancelBackgroundTaskCommand
        {
            get
            {
                _CancelBackgroundTaskCommand = _CancelBackgroundTaskCommand ?? new RelayCommand(CancelBackgroundTaskClick);
                return _CancelBackgroundTaskCommand;
            }
        }
        /// <summary>
        /// Cancelling only requests a stop. CancelAsync sets the worker's CancellationPending and
        /// Cancelled records the request; the work handler must check for it. Before the first job,
        /// _bw is null and this does nothing.
        /// </summary>
        protected virtual void CancelBackgroundTaskClick()
        {
            if (_bw != null)
            {
                if (_bw.IsBusy || IsInprogress)
                {
                    _bw.CancelAsync();
                    Cancelled = true;
                }
            }
        }


        /// <summary>
        /// Captured by RunWorkHorseTask. The completion code marshals its UI updates onto this
        /// dispatcher.
        /// </summary>
        protected System.Windows.Threading.Dispatcher UiDispatcher { get; set; }

        #region Fields

        private bool _IsVisible;
        private bool _IsIndeterminate;
        private IProgressWorker _WorkArg;
        private double _Progress;

        private BackgroundWorker _bw;
        private RelayCommand _CancelBackgroundTaskCommand;
        private System.ComponentModel.RunWorkerCompletedEventHandler _completedHandler;

        #endregion


        /// <summary>
        /// Returns silently while a job is running. IsInprogress stays true from the start until
        /// the completion reset runs. Call this on the UI thread: CurrentDispatcher returns the
        /// calling thread's dispatcher, and completion work is invoked on it.
        /// </summary>
        protected void RunWorkHorseTask(bool isIndeterminate, object payLoad, DoWorkEventHandler handler, RunWorkerCompletedEventHandler completedHandler)
        {
            if (IsInprogress)
            {
                return;
            }
            UiDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            IsIndeterminate = isIndeterminate;
            Progress = 0;
            IsVisible = true;


            // Each run gets a new worker, so handlers attached for an earlier run are not attached
            // to this one.
            _bw = new BackgroundWorker();
            _completedHandler = completedHandler;
            _bw.WorkerSupportsCancellation = true;
            _bw.WorkerReportsProgress = true;

            _bw.RunWorkerCompleted += _bw_RunWorkerCompleted;
            _bw.DoWork += handler;
            _bw.ProgressChanged += _bw_ProgressChanged;
            // Set before RunWorkerAsync, so a second call made before the worker finishes hits the
            // early return.
            IsInprogress = true;
            log?.Verbose(LogItem.Create("Startup Workhorde"));
            _bw.RunWorkerAsync(payLoad);
        }

        /// <summary>
        /// Forwards to ReportProgress, which raises ProgressChanged on the context captured when
        /// the worker started. Call it only after RunWorkHorseTask has created the worker, since
        /// _bw is null before that.
        /// </summary>
        public void RaiseProgressChanged(int iProgress)
        {
            _bw.ReportProgress(iProgress);
        }

        /// <summary>
        /// The first progress report switches an indeterminate bar to determinate before the value
        /// is shown.
        /// </summary>
        private void _bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (IsIndeterminate)
            {
                IsIndeterminate = false;
            }
            Progress = e.ProgressPercentage;
        }

        /// <summary>
        /// Exceptions from the caller's completion handler are caught and logged. This guarantees
        /// the finally block still clears IsInprogress, hides the view and clears Cancelled, so a
        /// failed handler does not block the next job.
        /// </summary>
        private void _bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                log?.Information(LogItem.Create("Calling OnComplete Handler"));
                UiDispatcher.Invoke(() => { _completedHandler?.Invoke(sender, e); });
            }
            catch (Exception ex)
            {
                log?.Error(ex, LogItem.Create("Completed Handler crashed"));
            }
            finally
            {
                UiDispatcher.Invoke(() =>
                {
                    IsInprogress = false;
                    IsVisible = false;
                    Cancelled = false;
                });
            }

            Progress = 0;
        }
    }
}
