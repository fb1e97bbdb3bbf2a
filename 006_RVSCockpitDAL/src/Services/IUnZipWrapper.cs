/*
 * Contract for the unzip worker; Run is redeclared with new, and instances are disposable.
 */
using System;
using System.Threading;

namespace RVSCockpit.DAL.Services
{
    public interface IUnZipWrapper : IProgressWorker, IDisposable
    {
        new WorkerCompletedResult Run(CancellationToken cts, object argObj);
    }
}
