using System.Linq;
using System.IO;
using System.Threading;
using CommonServiceLocator;
using LogServices;
using RVSCockpit.Models.RVS15Version;
using Infrastructure.FileServices;
using SettingsService.Interfaces;

namespace RVSCockpit.DAL.WebServices
{
    public class DownloadRvs15Update : RestartableFileDownloadAsync, IDownloadRvs<DbUpdateInfo>
    {

        public DownloadRvs15Update(ILogService log, ISettingsManager set):base(log, set)
        {
         
        }

        /// <summary>
        /// checks if a previous attempt to download the file failed
        /// </summary>
        /// <param name="dbUpdateInfo"></param>
        public bool IsDownloadIncomplete(DbUpdateInfo dbUpdateInfo )
        {
            return RestartableFileDownloadAsync.IsDownloadIncomplete(dbUpdateInfo.DownloadUrl, Path.GetDirectoryName(dbUpdateInfo.FnZipDownloaded));
        }

        /// <summary>
        /// downloads the update file from url to disk
        /// </summary>
        /// <param name="cts"></param>
        /// <param name="dbUpdateInfo"></param>
        public void DownloadFile(CancellationToken cts, DbUpdateInfo dbUpdateInfo)
        {
            base.DownloadFile(cts, dbUpdateInfo.DownloadUrl, dbUpdateInfo.FnZipDownloaded);
        }


        /// <summary>
        /// see if its ready to install
        /// </summary>
        /// <param name="dbUpdateInfo"></param>
        public bool IsDownloadComplete(DbUpdateInfo dbUpdateInfo)
        {
            return RestartableFileDownloadAsync.IsDownloadComplete(dbUpdateInfo.DownloadUrl, Path.GetDirectoryName(dbUpdateInfo.FnZipDownloaded));
        }

        /// <summary>
        /// Cancel
        /// </summary>
        /// <param name="dbUpdateInfo"></param>
        public void RemovePartialDownload(DbUpdateInfo dbUpdateInfo)
        {

            FileService.Delete(
                RestartableFileDownloadAsync.GetPathPartFileName(dbUpdateInfo.DownloadUrl, 
                Path.GetDirectoryName(dbUpdateInfo.FnZipDownloaded)));
        }

        public string GetDownloadFilename(DbUpdateInfo dbUpdateInfo)
        {
            return dbUpdateInfo.FnZipDownloaded;
        }
    }
}
