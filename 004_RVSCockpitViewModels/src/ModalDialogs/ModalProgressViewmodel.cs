/*
 * Runs a worker object supplied through WorkHorse inside a modal progress window. The window shows
 * the worker's messages and percentage, offers cancel and finish buttons, and returns the outcome
 * through CloseWindow. Run subscribes to the worker's events, creates a CancellationTokenSource,
 * and starts the base BackgroundWorker with DoWork, which calls WorkHorse.Run with the token.
 * Progress events are marshalled to the UI dispatcher and forwarded to the base bar as a
 * percentage, and cancel requests go back through the event args. On completion, Worker_Complete
 * builds a ModalProgessDialogResult and either closes at once or shows Finish, depending on
 * WorkHorse.CloseOnComplete.
 */
using Infrastructure.DialogServices;
using Infrastructure.Events;
using Infrastructure.Services;
using LogServices;
using Prism.Events;
using RVSCockpit.DAL.Services;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;

namespace RVSCockpit.ViewModels.ModalDialogs
{
    public class ModalProgressViewmodel : ModalProgressViewBase
        , IModalProgressViewmodel<ModalProgessDialogResult>

    {
        private ILogService log;
        private IEventAggregator ev;
        #region Public Properties

        /// <summary>
        /// Defaults to an empty delegate, so closing before a host assigns its own handler does
        /// nothing instead of throwing.
        /// </summary>
        public Action<ModalProgessDialogResult> CloseWindow { get; set; } = (args) => { };

        #endregion

        #region Model Properties

        private string _Title;

        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                SetProperty(ref _Title, value);
            }
        }
        private string _ProgressMessage;

        public string ProgressMessage
        {
            get
            {
                return _ProgressMessage;
            }
            set
            {
                SetProperty(ref _ProgressMessage, value);
            }
        }
        private string _CancelButtonText;

        public string CancelButtonText
        {
            get
            {
                return _CancelButtonText;
            }
            set
            {
                SetProperty(ref _CancelButtonText, value);
            }
        }
        private bool _IsCancelButtonVisible;

        public bool IsCancelButtonVisible
        {
            get
            {
                return _IsCancelButtonVisible;
            }
            set
            {
                SetProperty(ref _IsCancelButtonVisible, value);
            }
        }
        private bool _IsFinishButtonVisible;

        public bool IsFinishButtonVisible
        {
            get
            {
                return _IsFinishButtonVisible;
            }
            set
            {
                SetProperty(ref _IsFinishButtonVisible, value);
            }
        }
        private bool _IsStartEnabled;

        public bool IsStartEnabled
        {
            get
            {
                return _IsStartEnabled;
            }
            set
            {
                SetProperty(ref _IsStartEnabled, value);
            }
        }
        private bool _IsStartVisible;

        public bool IsStartVisible
        {
            get
            {
                return _IsStartVisible;
            }
            set
            {
                SetProperty(ref _IsStartVisible, value);
            }
        }
        private string _HeaderText;

        public string HeaderText
        {
            get
            {
                return _HeaderText;
            }
            set
            {
                SetProperty(ref _HeaderText, value);
            }
        }
        private RelayCommand _FinishCommand;
        /// <summary>
        /// Starts as Unknown, so pressing Finish before any job has completed reports
        /// CompletedState.Unknown.
        /// </summary>
        private ModalProgessDialogResult progressResult = new ModalProgessDialogResult { Result = CompletedState.Unknown };
        private RelayCommand _CancelCommand;
        /// <summary>
        /// Shared by CancelClick, the ExitAppEvent handler, the progress handler and DoWork. It
        /// exists only from Run until Worker_Complete sets it back to null.
        /// </summary>
        private CancellationTokenSource cts;
        /// <summary>
        /// Reset by Run and set when DoWork has left the worker, so an exit can wait for the job.
        /// </summary>
        private readonly ManualResetEventSlim jobStopped = new ManualResetEventSlim(true);
        /// <summary>
        /// The dispatcher of the thread that called Run. Progress and completion messages are
        /// invoked on it.
        /// </summary>
        private Dispatcher ui;

        public RelayCommand FinishCommand
        {
            get
            {
                _FinishCommand = _FinishCommand ?? new RelayCommand(FinishClick);
                return _FinishCommand;
            }

        }

        /// <summary>
        /// Returns whatever Worker_Complete last stored, or the initial Unknown result.
        /// </summary>
        private void FinishClick()
        {
            log.Information(LogItem.Create("Finished"));
            CloseWindow(progressResult);
        }
        public RelayCommand CancelCommand
        {
            get
            {
                _CancelCommand = _CancelCommand ?? new RelayCommand(CancelClick);
                return _CancelCommand;
            }
        }

        /// <summary>
        /// Cancelling the token has two effects. The worker sees it through the Cancel flag in the
        /// next progress event or through the token passed to WorkHorse.Run. The callback
        /// registered in Run also logs the cancellation. This handler uses log and cts, so it needs
        /// the injecting constructor and a running job.
        /// </summary>
        private void CancelClick()
        {
            log.Information(LogItem.Create("Cancelled"));
            cts.Cancel();
        }

        #endregion
        /// <summary>
        /// Sets default title and cancel text only. log stays null and ExitAppEvent is not
        /// subscribed, so this constructor is only enough for the designer.
        /// </summary>
        public ModalProgressViewmodel() : base()
        {
            log = null;
            Title = "Datei kopieren";
            CancelButtonText = "Abbrechen";
        }

        public ModalProgressViewmodel(ILogService _log, IEventAggregator _ev) : this()
        {
            log = _log;
            ev = _ev;
            // On application exit, a running job is cancelled, and the handler waits for the job
            // to stop for at most 10 * 60 * 1000 = 600000 ms, which is ten minutes.
            ev.GetEvent<ExitAppEvent>().Subscribe((obj) => {
                if (cts != null)
                {
                    cts.Cancel();
                    jobStopped.Wait(10 * 60 * 1000);
                }
            }
            ) ;

        }

        /// <summary>
        /// WorkHorse must be set before Run is called, because its headline, events and
        /// IsCancellable are read here. workArg is passed through untouched as the worker's
        /// argument, which DoWork receives as e.Argument.
        /// </summary>
        public void Run<TWorkArg>(TWorkArg workArg)
        {
            HeaderText = WorkHorse.Headline;
            IsStartEnabled = false;
            ui = Dispatcher.CurrentDispatcher;
            WorkHorse.OnProgressChanged += Worker_OnProgressChanged;
            WorkHorse.OnCompleted += Worker_OnCompleted;
            IsCancelButtonVisible = WorkHorse.IsCancellable;
            IsFinishButtonVisible = false;
            CancelButtonText = "Abbrechen";

            // A new source for each run, so a cancellation from an earlier job does not carry
            // over.
            cts = new System.Threading.CancellationTokenSource();
            jobStopped.Reset();
            cts.Token.Register(() => log.Information(LogItem.Create("Vorgang wurde abgebrochen.")));
            log.Information(LogItem.Create("Start Workhorse"));
            // Passing false starts with a determinate bar. Worker_Complete is the completion
            // handler, which the base class invokes on the UI dispatcher.
            RunWorkHorseTask(false, workArg, DoWork, Worker_Complete);
        }

        /// <summary>
        /// An OperationCanceledException from WorkHorse.Run becomes a Cancelled result with a null
        /// payload and an empty message. Any other exception is left to BackgroundWorker, which
        /// reports it through the completion args.
        /// </summary>
        void DoWork(object sender, DoWorkEventArgs e)
        {
            // This is called (and runs) on a non-UI (Worker) thread.
            log.Information(LogItem.Create("Do Work"));
            var workArg = e.Argument;
            try
            {
                WorkerCompletedResult res = WorkHorse.Run(cts.Token, workArg);
                e.Result = res;
                log.Information(LogItem.Create("Do Work finished. Result={@WorkerCompletedResult}", res));
            }
            catch (OperationCanceledException)
            {
                e.Result = new WorkerCompletedResult(CompletedState.Cancelled, null, "");
            }
            finally
            {
                jobStopped.Set();
            }

        }

        void Worker_Complete(object sender, RunWorkerCompletedEventArgs e)
        {
            // This is the result handler after the worker has completed. It runs on the UI thread.
            log.Information(LogItem.Create("Worker complete"));


            // DoWork stored a WorkerCompletedResult unless the job threw; then e.Result would
            // rethrow, and the error becomes a Failed result.
            var res = e.Error != null ? new WorkerCompletedResult(CompletedState.Failed, null, e.Error.Message) : (WorkerCompletedResult)e.Result;
            IsCancelButtonVisible = false;
            // The Finish button is shown only when the window stays open after completion.
            IsFinishButtonVisible = !WorkHorse.CloseOnComplete;

            ui.Invoke(new Action(() =>
            {
                ProgressMessage = res.FinishMessage;
            }));
            // The stored result is what FinishClick returns later when the window stays open.
            progressResult = new ModalProgessDialogResult
            {
                Result = res.State,
                Value = res.Payload,
                Message= res.FinishMessage
            };
            // When CloseOnComplete is set, the result is returned immediately and the user never
            // sees Finish.
            if (WorkHorse.CloseOnComplete)
            {
                CloseWindow(progressResult);
            }
            cts = null;
        }

        void Worker_OnCompleted(object sender, WorkerCompletedResult args)
        {
            // This method is called when worker has completed. It runs on a non-UI (Worker) thread.
        }

        /// <summary>
        /// Together with LastPercent, throttles logging to about one line per ten percent for each
        /// file.
        /// </summary>
        string LastFilename = "";

        /// <summary>
        /// Setting args.Cancel from the token is how cancellation reaches the worker through this
        /// event. Once cancellation is requested, the UI is no longer updated.
        /// </summary>
        void Worker_OnProgressChanged(object sender, ProgressEventArgs args)
        {
            // This method is called when worker progress has changed. It runs on a non-UI (Worker) thread.
            args.Cancel = cts.IsCancellationRequested;
            if(args.Cancel)
            {
                return;
            }

            ui.Invoke(new Action(() =>
            {
                ProgressMessage = WorkHorse.GetFormattedProgressMessage(args);
            }));

            // A new file name resets the log threshold, so each file logs its own progress steps
            // from the start.
            if (args.Filename != LastFilename)
            {
                LastFilename = args.Filename;
                LastPercent = 0;
            }
            // args.Percent is scaled by 100 and truncated. Example: 0.379 becomes 37, and 0.999
            // becomes 99.
            int p = (int)(args.Percent * 100);
            RaiseProgressChanged(p);
            // Example: with p = 37, p / 10 = 3, so a line is logged if the last logged step was
            // below 3, and the step becomes 3. Below 10 percent, p / 10 is 0 and nothing is
            // logged.
            if (LastPercent < p /10)
            {
                log.Information(LogItem.Create($"File: {args.Filename}, Percent:{args.Percent}; {FileSizeConverter.Format(args.BytesProcessed)} von {FileSizeConverter.Format(args.TotalBytesToProcess)}"));
                LastPercent = p / 10;
            }
        }
        private int LastPercent;

    }
}
