/*
 * Base for cancellable background jobs that report byte progress. Subclasses implement Run, store
 * the token in Token and call RaiseProgressChanged per block, which stamps the step name before
 * invoking the OnProgressChanged subscribers. Services are resolved in the constructor only when a
 * locator provider is set, otherwise they stay null. GetFormattedProgressMessage builds display
 * text and logs it at most once per 10 % step, and Dispose removes all event subscribers.
 * ProgressEventArgs carries progress to the events, and WorkerCompletedResult is what Run returns.
 */
using CommonServiceLocator;
using Infrastructure.Services;
using LogServices;
using Prism.Events;
using SettingsService.Interfaces;
using System;
using System.Runtime.CompilerServices;
using System.Threading;


namespace RVSCockpit.DAL.Services
{

    public abstract class ProgressWorker : IProgressWorker, IDisposable
    {
        protected ILogService log;
        protected ISettingsManager settings;
        protected IRegistryService registry;
        protected IEventAggregator ev;
        public delegate void ProgressChangedDelegate(object sender, ProgressEventArgs args);
        public delegate void CompletedDelegate(object sender, WorkerCompletedResult args);

        /// <summary>
        /// Both events start with an empty delegate; after Dispose has removed every subscriber
        /// they are null.
        /// </summary>
        public virtual event ProgressChangedDelegate OnProgressChanged = delegate { };
        public virtual event CompletedDelegate OnCompleted = delegate { };

        public CancellationToken Token { get; protected set; }
        public string Title { get; set; }
        public string Headline { get; set; }
        public bool IsCancellable { get; set; }
        public bool CloseOnComplete { get; set; }

        public ProgressWorker()
        {
            if (ServiceLocator.IsLocationProviderSet)
            {
                log = ServiceLocator.Current.TryResolve<ILogService>();
                settings = ServiceLocator.Current.GetInstance<ISettingsManager>();
                registry = ServiceLocator.Current.GetInstance<IRegistryService>();
                ev = ServiceLocator.Current.GetInstance<IEventAggregator>();
            }
        }

        protected void RaiseProgressChanged(object sender, ProgressEventArgs args, string currentStep)
        {
            args.CurrentStep = currentStep;
            OnProgressChanged?.Invoke(sender, args);
        }

        protected void RaiseCompletedEvent(object sender, WorkerCompletedResult args)
        {
            OnCompleted?.Invoke(sender, args);
        }

        /// <summary>
        /// Last logged progress step in tenths (0 to 10), kept per worker instance.
        /// </summary>
        private int LastPercentage = 0;
        public abstract WorkerCompletedResult Run(CancellationToken cts, object workArg);
        public virtual string GetFormattedProgressMessage(ProgressEventArgs args,
            [CallerFilePath] string sourceFile = null, [CallerMemberName] string sourceMember = null, [CallerLineNumber] int sourceLine = 0)
        {
            // Percent (0 to 1) is scaled to tenths, e.g. 0.37 gives 3.7, truncated to 3. A drop
            // below the last step, such as a new file starting, resets the counter so logging
            // starts again.
            var percentage = (int)(args.Percent * 100 / 10.0);
            if (LastPercentage > percentage)
                LastPercentage = 0;
            var ret = String.Format("{0} - {1}: {2} von {3} ({4:P2})",
                args.CurrentStep, args.Filename, FileSizeConverter.Format(args.BytesProcessed), FileSizeConverter.Format(args.TotalBytesToProcess), args.Percent);
            // Logs only when the step rises, so one file produces at most about ten verbose
            // entries.
            if (LastPercentage < percentage)
            {
                log.Verbose(LogItem.Create("GetFormattedProgressMessage: " + ret), sourceFile, sourceMember, sourceLine);
                LastPercentage = percentage;
            }
            return ret;
        }

        protected virtual void ClearEvents()
        {
            // Every subscriber, including the initial empty delegate, is removed one by one.
            Delegate[] handlers = OnCompleted?.GetInvocationList() ?? new Delegate[0];
            foreach (CompletedDelegate handler in handlers)
            {
                OnCompleted -= handler;
            }

            handlers = OnProgressChanged?.GetInvocationList() ?? new Delegate[0];
            foreach (ProgressChangedDelegate handler in handlers)
            {
                OnProgressChanged -= handler;
            }
        }
        public virtual void Dispose()
        {
            ClearEvents();
        }
    }

    public class ProgressEventArgs
    {
        public ProgressEventArgs()
        {
        }

        public ProgressEventArgs(bool cancel, string filename, long totalBytes, long bytesProcessed)
        {
            Cancel = cancel;
            TotalBytesToProcess = totalBytes;
            BytesProcessed = bytesProcessed;
            Filename = filename;
        }

        public bool Cancel { get; set; }
        public string CurrentStep { get; set; }
        public string Filename { get; set; }
        public long TotalBytesToProcess { get; set; }
        public long BytesProcessed { get; set; }
        /// <summary>
        /// Fraction from 0 to 1, and 0 when the total is 0 or less, e.g. 512 of 2048 bytes gives
        /// 0.25.
        /// </summary>
        public double Percent => TotalBytesToProcess > 0 ? ((double)BytesProcessed) / ((double)TotalBytesToProcess) : 0;   //0-1
    }

    public class WorkerCompletedResultBase
    {
        public CompletedState State { get; set; }
        public string FinishMessage { get; set; }
    }

    public class WorkerCompletedResult : WorkerCompletedResultBase
    {
        public WorkerCompletedResult()
        {
        }

        /// <summary>
        /// Despite its name, the first parameter is the final state in all cases. Payload carries
        /// the result, e.g. the Base64 digest from FileHash.
        /// </summary>
        public WorkerCompletedResult(CompletedState cancelled, object payload = null, string message = "")
        {
            State = cancelled;
            Payload = payload;
            FinishMessage = message;
        }

        public object Payload { get; set; }
    }
}
