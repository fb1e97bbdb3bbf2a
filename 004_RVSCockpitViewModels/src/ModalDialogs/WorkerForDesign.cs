/*
 * Gives the designer a ProgressWorker with a fixed title, headline and the cancellable flag set,
 * so the progress dialog can be previewed. Run throws at once, so this worker cannot do real work.
 */
namespace RVSCockpit.ViewModels.ModalDialogs
{
    using RVSCockpit.DAL.Services;
    using System.Threading;

    public class WorkerForDesign : ProgressWorker
    {
        public WorkerForDesign() : base()
        {
            Title = "Datei kopieren";
            Headline = "Kopiere xyz.fmpur nach blah\\blah\\xyz.fmpur";
            IsCancellable = true;
        }

        public override WorkerCompletedResult Run(CancellationToken cts, object workArg)
        {
            throw new System.NotSupportedException("Nur für den Designer");
        }
    }
}
