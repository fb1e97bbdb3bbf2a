/*
 * Background worker that downloads one file over HTTP with WebClient and reports progress and
 * completion through ProgressWorker. Run takes a DownloadFileArgs, stores the URL, target path and
 * cancellation token in fields, then blocks until StartDownloadAsync ends. WebClient progress
 * events are forwarded as ProgressEventArgs, and cancellation is checked in that progress handler,
 * which calls CancelAsync on the shared client field. The result carries a
 * DownloadFileCompletedEventArgs payload whose HttpStatus encodes how the download ended.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Net;
using RVSCockpit.DAL.Services;
using System.Threading;
using LogServices;
using System.IO;

namespace RVSCockpit.DAL.WebServices
{
    public class DownloadFileAsync : ProgressWorker
    {
        private string downloadUrl;
        private string DestinationFilename;

        public override WorkerCompletedResult Run(CancellationToken cts, object workArg)
        {
            this.Token = cts;
            // workArg must be a DownloadFileArgs; any other type makes the "as" cast yield null
            // and the next line throw.
            var downloadFileArgs = workArg as DownloadFileArgs;
            this.downloadUrl = downloadFileArgs.DownloadUrl;
            this.DestinationFilename = downloadFileArgs.DestinationFilename;

            // This setting is process-wide and limits every later connection made through
            // ServicePointManager to TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;


            var taskResult = this.StartDownloadAsync();
            // Blocks the calling thread until the download ends. Run is therefore synchronous even
            // though the download itself is asynchronous.
            taskResult.Wait();
            var workerResult = taskResult.Result;
            // A set token overrides whatever StartDownloadAsync reported. A cancelled download
            // that landed in a catch block as Failed is therefore returned as Cancelled.
            if (Token.IsCancellationRequested)
            {
                workerResult.State = CompletedState.Cancelled;
            }
            else
            {
                workerResult.State = taskResult.Result.State;
            }
            return workerResult;
        }



        /// <summary>
        /// Kept as a field so the progress handler can cancel the download and Dispose can release
        /// the client.
        /// </summary>
        WebClient client;
        public async Task<WorkerCompletedResult> StartDownloadAsync()
        {
            log.Information(LogItem.Create("Download: " + this.downloadUrl + " -> " + this.DestinationFilename));
            WorkerCompletedResult result  = new WorkerCompletedResult()
            {
                State = CompletedState.Unknown
            };
            // Offline is detected before any WebClient is created, so no events fire in this case.
            if (NetworkStatus.IsAvailable == false)
            {
                result.State = CompletedState.Failed;
                result.FinishMessage = "Internet nicht verfügbar";
                return result;
            }
              
            using (client = new WebClient())
            {
                client.DownloadProgressChanged += Client_DownloadProgressChanged;
                client.DownloadFileCompleted += Client_DownloadFileCompleted;
                try
                {
                    log.Information(LogItem.Create("Beginne Download von " + this.downloadUrl + " nach " + DestinationFilename));
                    // After CancelAsync the awaited task ends in an exception, which one of the
                    // catch blocks below turns into a Failed result.
                    await client.DownloadFileTaskAsync(this.downloadUrl, DestinationFilename);
                    result = new WorkerCompletedResult()
                    {
                        State = CompletedState.Finished,
                        Payload = new DownloadFileCompletedEventArgs() { StatusCode = DownloadFileCompletedEventArgs.DownloadStatusCode.OK, Filename = DestinationFilename, HttpStatus = 200 }
                    };
                }
                catch (WebException we)
                {
                    log?.Error(we,LogItem.Create("Download failed"));
                    // 999 stands for a WebException without an HTTP response, such as a failed
                    // connection.
                    int httpResult = 999;
                    HttpWebResponse response = we.Response as HttpWebResponse;
                    if (response != null)
                    { 
                        log?.Error(LogItem.Create($"HttpStatusCode = {response.StatusCode}, {response.StatusDescription}"));
                        // A 404 response, for example, gives HttpStatus 404 and the message "Http
                        // Fehler: 404 ...".
                        httpResult = (int)response.StatusCode;
                    }

                    DownloadFileCompletedEventArgs dfa = new DownloadFileCompletedEventArgs()
                    {
                        StatusCode = DownloadFileCompletedEventArgs.DownloadStatusCode.HttpError,
                        HttpStatus = httpResult
                    };
                    result = new WorkerCompletedResult()
                    {
                        State = CompletedState.Failed,
                        Payload = dfa,
                        FinishMessage =$"Http Fehler: {dfa.HttpStatus} bei Download des Aktualisierungspaketes."
                    };
                }
                catch (Exception ex)
                {
                    log?.Error(ex, LogItem.Create("Download failed"));
                    DownloadFileCompletedEventArgs dfa = new DownloadFileCompletedEventArgs()
                    {
                        StatusCode = DownloadFileCompletedEventArgs.DownloadStatusCode.ExceptionOccured,
                        HttpStatus = 9000
                    };
                    result = new WorkerCompletedResult()
                    {
                        State = CompletedState.Failed,
                        Payload = dfa
                    };
                }
                
            }
            log.Information(LogItem.Create("{@CompletedEventArgs}", result));
            return result;
        }

        /// <summary>
        /// This handler raises the worker's completed event on top of the result that Run returns,
        /// so listeners can see completion twice. Cancelled takes priority over an error when both
        /// are set.
        /// </summary>
        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            DownloadFileCompletedEventArgs dfa = new DownloadFileCompletedEventArgs()
            {
                Filename = this.DestinationFilename,
                StatusCode = e.Error == null ? DownloadFileCompletedEventArgs.DownloadStatusCode.OK : DownloadFileCompletedEventArgs.DownloadStatusCode.ExceptionOccured
            };
            var workercompleted = new WorkerCompletedResult()
            {
                State = e.Cancelled ? CompletedState.Cancelled : e.Error != null ? CompletedState.Failed : CompletedState.Finished,
                Payload = dfa
            };
            log.Information(LogItem.Create("{@CompletedEventArgs}", workercompleted));
            this.RaiseCompletedEvent(this, workercompleted);
        }

        /// <summary>
        /// Cancellation is only noticed when a progress event arrives, so a download that has
        /// stalled is not cancelled until more data comes in. TotalBytesToReceive is -1 when the
        /// server sends no content length.
        /// </summary>
        private void Client_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            if (this.Token.IsCancellationRequested)
            {
                log.Information(LogItem.Create("Request cancelled"));
                this.client.CancelAsync();
            }
            this.RaiseProgressChanged(this,
                 new ProgressEventArgs()
                 {
                     Filename = Path.GetFileName(this.DestinationFilename),
                     TotalBytesToProcess = e.TotalBytesToReceive,
                     BytesProcessed = e.BytesReceived,
                     Cancel = false
                 }, "Download");
        }

        public override void Dispose()
        {
            this.client?.Dispose();
            base.Dispose();
        }
    }

    /// <summary>
    /// Run reads both properties; the URL and the full target path must be filled in.
    /// </summary>
    public class DownloadFileArgs : IWorkArg
    {
        public string DownloadUrl { get; set; }
        public string DestinationFilename { get; set; }
    }

    /// <summary>
    /// HttpStatus is 200 on success, the server's code for an HTTP error, 999 when there was no
    /// response, 9000 for other exceptions, and 0 when built by the completed handler.
    /// </summary>
    public class DownloadFileCompletedEventArgs
    {
        public enum DownloadStatusCode
        {
            OK = 0,
            HttpError = 1,
            ExceptionOccured = 2
        }

        public DownloadStatusCode StatusCode { get; set; }
        public int HttpStatus { get; set; }
        public string Filename { get; set; }

    }
}
