/*
 * Downloads one file over HTTPS into a sibling part file and renames it to the destination only
 * after a complete transfer. If the server answers with partial content, the download resumes from
 * the part file's length. DownloadFile runs the read loop and raises ResumablityChanged once,
 * ProgressChanged after each chunk and Completed at the end. Pause, Unpause and StopDownload steer
 * that loop through the shared Stop flag and a one-slot semaphore. A stopped or cancelled download
 * keeps its part file, so a later DownloadFile call with the same destination can resume it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using CommonServiceLocator;
using Infrastructure.FileServices;
using Infrastructure.Services;
using LogServices;
using RVSCockpit.DAL.Events;
using SettingsService.Interfaces;

namespace RVSCockpit.DAL.WebServices
{
    public class RestartableFileDownloadAsync : IRestartableFileDownloadAsync
    {

        /// <summary>
        /// Size of each read from the response stream, 10 KiB.
        /// </summary>
        private static int BufferSize = 10 * 1024;

        internal ILogService log;
        internal ISettingsManager settings;
        public RestartableFileDownloadAsync(ILogService logger, ISettingsManager set)
        {
            log = logger;
            settings = set; 
        }

        public event EventHandler<DownloadStatusChangedEventArgs> ResumablityChanged;
        public event EventHandler<DownloadProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<DownloadCompletedEventArgs> Completed;


        /// <summary>
        /// Changed only by Pause and Unpause, so repeated Pause calls take the semaphore once and
        /// Unpause releases only what Pause took.
        /// </summary>
        private bool Paused;
        /// <summary>
        /// Starts true and is cleared at the start of each DownloadFile; StopDownload sets it so
        /// the read loop ends after the current chunk.
        /// </summary>
        private bool Stop = true;
        private bool CleanUp = false;
        private string filename;

        /// <summary>
        /// Starts with one free slot. While Pause holds it, the loop's Wait blocks. Otherwise the
        /// loop takes it and releases it at once, so it stays free while the download runs.
        /// </summary>
        private SemaphoreSlim pauseLock = new SemaphoreSlim(1);

        /// <summary>
        /// True when a part file for the URL's last segment exists in downloadPath, whatever its
        /// size; an empty URL gives false.
        /// </summary>
        protected static bool IsDownloadIncomplete(string UpgradeUrl, string downloadPath)
        {
            if (string.IsNullOrEmpty(UpgradeUrl))
                return false;

            var isDownloadIncomplete = false;
            if (FileService.Exists(GetPathPartFileName(UpgradeUrl, downloadPath)))
                isDownloadIncomplete = true;
            return isDownloadIncomplete;
        }

        /// <summary>
        /// True when the finished file, named after the last segment of the URL, already exists in
        /// downloadPath.
        /// </summary>
        protected static bool IsDownloadComplete(string UpgradeUrl, string downloadPath)
        {
            if (string.IsNullOrEmpty(UpgradeUrl))
                return false;

            var file = Path.GetFileName(UpgradeUrl);
            var isDownloadComplete = FileService.Exists(Path.Combine(downloadPath, file));
            return isDownloadComplete;
        }

        protected static string GetPathPartFileName(string fromURL, string downloadPath)
        {
            var downloadedFile = Path.GetFileName(fromURL);
            return GetPathPartFileName(Path.Combine(downloadPath, downloadedFile));
        }

        /// <summary>
        /// Appends "part" to the extension: "update.zip" has extension ".zip" and becomes
        /// "update.zippart", while "update" has none and becomes "update.part". The name is logged
        /// only when a service locator is configured.
        /// </summary>
        public static string GetPathPartFileName(string downloadFn)
        {

            var downloadExt = Path.GetExtension(downloadFn);
            var partName = Path.ChangeExtension(downloadFn, downloadExt + "part");

            if (ServiceLocator.IsLocationProviderSet)
            {
                var log = ServiceLocator.Current.GetInstance<ILogService>();
                log.Information(LogItem.Create($"Partfilename:{partName}"));
            }

            return partName;
        }


        /// <summary>
        /// Returns NoInternet without touching any file when the network is down. WebExceptions
        /// become result codes; other exception types, such as IO errors, are not caught here.
        /// </summary>
        protected virtual DownloadFileResponse DownloadFile(CancellationToken cts, string DownloadLink, string DestinationPath)
        {

            if (!NetworkStatus.IsAvailable)
                return new DownloadFileResponse(DownloadFileResponse.DownloadResultCode.NoInternet, "Internet nicht verfügbar.");
            filename = Path.GetFileName(DestinationPath);
            Stop = false;
            log.Information(LogItem.Create($"Download {filename} from {DownloadLink}"));

            var partFilename = GetPathPartFileName(DestinationPath);
            // The same FileInfo is measured here and opened for writing below, so the resume
            // offset and the written file always refer to the same part path.
            var fileinfo = FileService.GetFileInfo(partFilename);
            long existingLength = 0;
            if (fileinfo.Exists)
            {
                existingLength = fileinfo.Length;
            }

            var path = Path.GetDirectoryName(DestinationPath);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            // This is a process-wide setting: every later request through ServicePointManager also
            // uses TLS 1.2 only.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(DownloadLink);
            // With no proxy the request connects directly.
            request.Proxy = null;
            // Requests bytes from the part file's length onward; with no part file the range
            // starts at 0, which covers the whole file.
            request.AddRange(existingLength);
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // Example: 4,000 bytes already on disk and a 206 reply with ContentLength
                    // 6,000 give a total of 10,000 for progress.
                    long full_file_length = existingLength + response.ContentLength;

                    bool partial = false;
                    if (response.StatusCode == HttpStatusCode.PartialContent)
                    {
                        log.Information(LogItem.Create($"Download wird fortgesetzt, bisher empfangen {Infrastructure.Services.FileSizeConverter.Format(existingLength)}, Restlänge {FileSizeConverter.Format(response.ContentLength)}"));
                        // A 206 reply to a range starting at 0 carries the whole file, so it is
                        // written fresh rather than appended.
                        partial = existingLength > 0;
                    }
                    else
                    {
                        // Any other status means the server sent the whole body, so the offset is
                        // reset and the part file is recreated.
                        log.Information(LogItem.Create("Download wird gestartet"));
                        existingLength = 0;
                        full_file_length = response.ContentLength;
                        partial = false;
                    }
                    OnResumabilityChanged(new DownloadStatusChangedEventArgs(partial));

                    // Append keeps the bytes already received; Create truncates the part file.
                    using (FileStream fileStream = fileinfo.Open(partial ? FileMode.Append : FileMode.Create, FileAccess.Write))
                    {
                        using (Stream responseStream = response.GetResponseStream())
                        {
                            var buffer = new byte[BufferSize];
                            int bytesRead = 0;
                            // Counting starts at the bytes already on disk, so reported progress
                            // continues from the resumed position.
                            var totalBytesRead = bytesRead + existingLength;
                            var stopwatch = Stopwatch.StartNew();
                            // Cancellation and Stop are checked before each read, so a request
                            // takes effect after the chunk in progress. A Read returning 0 marks
                            // the end of the body.
                            while (!cts.IsCancellationRequested && !Stop && (bytesRead = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                fileStream.Write(buffer, 0, bytesRead);
                                totalBytesRead += bytesRead;
                                // Bytes per second: the bytes received in this call, divided by
                                // the seconds elapsed in this call.
                                float currentSpeed = (totalBytesRead - existingLength) / (float)stopwatch.Elapsed.TotalSeconds;

                                OnProgressChanged(new DownloadProgressChangedEventArgs(totalBytesRead, full_file_length, (long)currentSpeed));
                                Thread.Sleep(1);
                                // Blocks here while Pause holds the slot; the immediate Release
                                // hands it back so the next chunk does not block.
                                pauseLock.Wait();
                                pauseLock.Release();
                            }
                            stopwatch.Stop();
                        }
                    }
                }

                // Completed carries Ok only when the loop reached the end of the stream. On Ok,
                // OnCompleted moves the part file onto DestinationPath before subscribers are
                // notified.
                OnCompleted(new DownloadCompletedEventArgs(
                    !Stop && !cts.IsCancellationRequested ? Events.RvsCockpitDownloadFileCompletedEventArgs.CompletionCode.Ok : Events.RvsCockpitDownloadFileCompletedEventArgs.CompletionCode.Cancelled, -1, DestinationPath));

                return new DownloadFileResponse((Stop || cts.IsCancellationRequested) ? DownloadFileResponse.DownloadResultCode.Cancelled : DownloadFileResponse.DownloadResultCode.OK, "");
            }
            catch (WebException webEx)
            {
                // The error reply is released when the exception has been handled.
                using (webEx.Response)
                {
                    log.Error(webEx, LogItem.Create("Download Error"));

                    var httpWebResponse = webEx.Response as HttpWebResponse;
                    // Stays -1 when the exception carries no HTTP response, as with a connection
                    // failure.
                    var httpStatus = -1;
                    if (httpWebResponse != null)
                    {
                        log?.Error(LogItem.Create($"HttpStatusCode = { httpWebResponse.StatusCode}, { httpWebResponse.StatusDescription }"));
                        httpStatus = (int)httpWebResponse.StatusCode;

                        // Replies of 200 and 404 return here without raising Completed. Every other
                        // case raises Completed with CompletionCode.Exception and returns Error.
                        switch (httpWebResponse.StatusCode)
                        {
                            case HttpStatusCode.OK:
                                return new DownloadFileResponse(DownloadFileResponse.DownloadResultCode.OK, webEx.Message);

                            case HttpStatusCode.NotFound:
                                return new DownloadFileResponse(DownloadFileResponse.DownloadResultCode.NotFound, webEx.Message);
                        }
                    }

                    var args = new DownloadCompletedEventArgs(Events.RvsCockpitDownloadFileCompletedEventArgs.CompletionCode.Exception, httpStatus, DestinationPath) { Message = webEx.Message };
                    log.Error(LogItem.Create($"{{@DownloadCompletedEventArgs}}", args));
                    OnCompleted(args);
                    return new DownloadFileResponse(DownloadFileResponse.DownloadResultCode.Error, webEx.Message);
                }
            }
        }


        /// <summary>
        /// Taking the semaphore can block briefly if the loop holds it between its Wait and
        /// Release.
        /// </summary>
        public void Pause()
        {
            if (!Paused)
            {
                Paused = true;
                pauseLock.Wait();
            }
        }

        public void Unpause()
        {
            if (Paused)
            {
                Paused = false;
                pauseLock.Release();
            }
        }

        /// <summary>
        /// Unpause is needed so a paused loop wakes, sees Stop and exits instead of staying
        /// blocked.
        /// </summary>
        public void StopDownload(bool cleanUpPartDownload)
        {
            Stop = true;
            CleanUp = cleanUpPartDownload;
            Unpause();
        }

        protected virtual void OnResumabilityChanged(DownloadStatusChangedEventArgs e)
        {
            ResumablityChanged?.Invoke(this, e);
        }

        protected virtual void OnProgressChanged(DownloadProgressChangedEventArgs e)
        {
            ProgressChanged?.Invoke(this, e);
        }

        /// <summary>
        /// On Ok, any existing destination file is deleted first so the part file can be moved onto
        /// its name. Other codes leave the part file in place for a later resume.
        /// </summary>
        protected virtual void OnCompleted(DownloadCompletedEventArgs e)
        {
            if (e.CompletionCode == Events.RvsCockpitDownloadFileCompletedEventArgs.CompletionCode.Ok)
            {
                var partFilename = GetPathPartFileName(e.FileName);

                // Zielfile löschen
                FileService.Delete(e.FileName);

                // PartFile auf das Zielfile umbenennen
                FileService.Move(partFilename, e.FileName);
            }
            Completed?.Invoke(this, e);
        }

    }

    public class DownloadCompletedEventArgs : EventArgs
    {
        public DownloadCompletedEventArgs(Events.RvsCockpitDownloadFileCompletedEventArgs.CompletionCode statusCode, int httpStatus, string fileName)
        {
            CompletionCode = statusCode;
            HttpStatus = httpStatus;
            FileName = fileName;
        }

        public Events.RvsCockpitDownloadFileCompletedEventArgs.CompletionCode CompletionCode { get; private set; }
        public int HttpStatus { get; private set; }
        public string FileName { get; set;  }
        public string Message { get; set; }
    }

    public class DownloadStatusChangedEventArgs : EventArgs
    {

        /// <summary>
        /// True only when a 206 reply arrived and a part file with data already existed.
        /// </summary>
        public DownloadStatusChangedEventArgs(bool canResume)
        {
            this.ResumeSupported = canResume;
        }

        public bool ResumeSupported
        {
            get;
            private set;
        }
    }

    public class DownloadProgressChangedEventArgs : EventArgs
    {

        public DownloadProgressChangedEventArgs(long totalReceived, long fileSize, long currentSpeed)
        {
            this.BytesReceived = totalReceived;
            this.TotalBytesToReceive = fileSize;
            this.CurrentSpeed = currentSpeed;
        }

        public long BytesReceived
        {
            get;
            private set;
        }

        public long TotalBytesToReceive
        {
            get;
            private set;
        }

        /// <summary>
        /// Example: 2,500 of 10,000 bytes gives 25.
        /// </summary>
        public float ProgressPercentage
        {
            get
            {
                return ((float)BytesReceived / (float)TotalBytesToReceive) * 100;
            }
        }

        public float CurrentSpeed
        {
            get;
            private set;
        }

        /// <summary>
        /// Remaining bytes divided by the current speed; for example, 6,000 bytes left at 2,000
        /// bytes per second gives 3 seconds.
        /// </summary>
        public TimeSpan TimeLeft
        {
            get
            {
                return TimeSpan.FromSeconds((TotalBytesToReceive - BytesReceived) / CurrentSpeed);
            }
        }
    }


    public class DownloadFileResponse
    {
        /// <summary>
        /// OK and NotFound reuse the HTTP status values; Cancelled, NoInternet and Error lie
        /// outside the range of HTTP status codes.
        /// </summary>
        public enum DownloadResultCode
        {
            OK = 200,
            NotFound = 404,
            Cancelled = 800,
            NoInternet = 900,
            Error = 999
        }

        public DownloadFileResponse(DownloadResultCode statusCode, string message)
        {
            StatusCode = statusCode;
            Message = message;
        }
        public DownloadResultCode StatusCode { get; set; }
        public string Message { get; set; }
    }
}
