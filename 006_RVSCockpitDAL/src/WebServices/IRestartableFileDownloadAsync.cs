/*
 * Event-driven contract for a download that can be paused, resumed from its original URL, or
 * stopped with or without its partial data. Completed fires for every outcome, so handlers must
 * read the result from DownloadCompletedEventArgs rather than assume success.
 */
using System;

namespace RVSCockpit.DAL.WebServices
{
    /// <summary>
    /// Pause keeps the download resumable through Unpause, while the argument to StopDownload
    /// decides whether the partial data and offset survive.
    /// </summary>
    public interface IRestartableFileDownloadAsync
    {
        /// <summary>
        /// This event fires when the download completes. It may fire due to
        /// a completed download, a canceled download, or a failed download.
        /// </summary>
        event EventHandler<DownloadCompletedEventArgs> Completed;

        /// <summary>
        /// This event fires when the progress of the download changes
        /// </summary>
        event EventHandler<DownloadProgressChangedEventArgs> ProgressChanged;

        /// <summary>
        /// This event fires when the ability to resume a download changes
        /// </summary>
        event EventHandler<DownloadStatusChangedEventArgs> ResumablityChanged;

        /// <summary>
        /// This method pauses the download. After calling this method, the
        /// downloader stops downloading.
        /// </summary>
        void Pause();

        /// <summary>
        /// This method stops the download.
        /// </summary>
        /// <param name="cleanUpPartDownload"> true: deletes the partial download and set download offset to "0"
        ///                                    false: maintains the partial download and download offset remain unchanged </param>
        void StopDownload(bool cleanUpPartDownload);

        /// <summary>
        /// This method unpauses the download. If a download was paused,
        /// calling this method will cause it to resume using the URL from
        /// which it was originally downloading.
        /// </summary>
        void Unpause();
    }
}
