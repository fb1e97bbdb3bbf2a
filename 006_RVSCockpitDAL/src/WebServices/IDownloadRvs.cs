/*
 * Download contract keyed by a version-info type T: a cancellable download plus per-version checks
 * for complete and partial files.
 */
using System.Threading;

namespace RVSCockpit.DAL.WebServices
{
    public interface IDownloadRvs<T> : IRestartableFileDownloadAsync
    {
        void DownloadFile(CancellationToken cts, T versionInfo);
        bool IsDownloadComplete(T versionInfo);
        bool IsDownloadIncomplete(T versionInfo);
        void RemovePartialDownload(T versionInfo);
        string GetDownloadFilename(T versionInfo);
    }
}
