/*
 * Shared contract for zip, unzip and copy workers: Run returns a WorkerCompletedResult whose State
 * is a CompletedState, and progress and completion are also published as events.
 */
using System.Runtime.CompilerServices;
using System.Threading;

namespace RVSCockpit.DAL.Services
{
    public enum CompletedState
    {
        /// <summary>
        /// Unknown is 0 and therefore the default value; the shown callers treat every state except
        /// Finished as a stop.
        /// </summary>
        Unknown,
        Finished,
        Cancelled,
        Failed,
        InvalidPassword,
        /// <summary>
        /// InProgress is pinned to 9; Exception is 5.
        /// </summary>
        InProgress = 9,
        Exception = 5,
        Sucess = Finished, OK = Finished, Completed = Finished, Commit = Finished,
        Cancel = Cancelled, Canceled = Cancelled, Closed = Cancelled,
        Error = Failed, Erroneous = Failed,
    };

    /// <summary>
    /// When the caller-info parameters of GetFormattedProgressMessage are omitted, the compiler
    /// fills in the calling file, member and line at each call site.
    /// </summary>
    public interface IProgressWorker
    {
        /// <summary>
        /// Executed when the <see cref="ProgressWorker"/> completes
        /// </summary>
        event ProgressWorker.CompletedDelegate OnCompleted;
        /// <summary>
        /// Executed when the <see cref="ProgressWorker"/> progress changed
        /// </summary>
        event ProgressWorker.ProgressChangedDelegate OnProgressChanged;

        /// <summary>
        /// Starts the work
        /// </summary>
        /// <param name="workArg"><see cref="ProgressWorker"/> may require finally the workArg object</param>
        /// <param name="cts">CancellationToken<see cref="ProgressWorker"/> monitor this object for cancellation requests</param>
        WorkerCompletedResult Run(CancellationToken cts, object workArg);

        /// <summary>
        /// Erzeugt den anzuzeigenden Bearbeitungsmeldungs-String
        /// </summary>
        /// <param name="args">orgininales progrssChanged EventArgs</param>
        string GetFormattedProgressMessage(ProgressEventArgs args, [CallerFilePath] string sourceFile = null, [CallerMemberName] string sourceMember = null, [CallerLineNumber] int sourceLine = 0);

        /// <summary>
        /// Titlebar
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// <para>Headline.</para>
        /// </summary>
        string Headline { get; set; }

        /// <summary>
        /// Cancellable
        /// </summary>
        bool IsCancellable { get; set; }

        bool CloseOnComplete { get; set; }
    }
}
