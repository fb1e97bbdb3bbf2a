/*
 * Offers a blocking download call that reuses the resumable base download with a token nothing can
 * cancel, so only StopDownload on the same instance ends a transfer early. It logs through the
 * service locator when one is configured. The outcome is returned as a DownloadFileResponse, and
 * the base still raises its events.
 */
using Prism;
using System;
using System.Net;
using System.Threading;
using CommonServiceLocator;
using LogServices;
using SettingsService.Interfaces;
using System.Runtime;
using System.Runtime.Versioning;

namespace RVSCockpit.DAL.WebServices
{
    public class DownloadFileSync : RestartableFileDownloadAsync, IDownloadFileSync, IRestartableFileDownloadAsync
    {
        public DownloadFileSync(ILogService log, ISettingsManager set) : base(log, set)
        { }

        public DownloadFileResponse DownloadFile(string uri, string filename)
        {
            // This local log hides the inherited field and stays null without a service locator,
            // hence the null-conditional call in the catch block.
            ILogService log = null;
            if (ServiceLocator.IsLocationProviderSet)
            {
                log = ServiceLocator.Current.GetInstance<ILogService>();
                log.Information(LogItem.Create("Download: " + uri + " -> " + filename));
            }

            if (!NetworkStatus.IsAvailable)
                return new DownloadFileResponse(DownloadFileResponse.DownloadResultCode.NoInternet, "Internet nicht verfügbar");

            try
            {
                // No other code holds this source, so the token never fires.
                var cts = new CancellationTokenSource();
                return base.DownloadFile(cts.Token, uri, filename);

            }
            catch (WebException webEx)
            {

                log?.Error(webEx, LogItem.Create($"Fehler beim Download. Datei: {filename}, Uri: {uri}"));
                var httpWebResponse = webEx.Response as HttpWebResponse;

                // Maps a 200 or 404 reply to the matching result; any other reply, or a WebException
                // with no HTTP response, gives Error.
                if (httpWebResponse != null)
                {
                    switch (httpWebResponse.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return new DownloadFileResponse(DownloadFileResponse.DownloadResultCode.OK, webEx.Message);

                        case HttpStatusCode.NotFound:
                            return new DownloadFileResponse(DownloadFileResponse.DownloadResultCode.NotFound, webEx.Message);

                        default:
                            return new DownloadFileResponse(DownloadFileResponse.DownloadResultCode.Error, webEx.Message);
                    }
                }
                else
                    return new DownloadFileResponse(DownloadFileResponse.DownloadResultCode.Error, webEx.Message);
            }
            return new DownloadFileResponse(DownloadFileResponse.DownloadResultCode.OK, "");
        }
    }
}
