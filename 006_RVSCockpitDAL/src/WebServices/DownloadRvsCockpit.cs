using RVSCockpit.Models.CockpitVersion;
using System.Threading;
using System.Linq;
using Infrastructure.FileServices;
using LogServices;
using CommonServiceLocator;
using SettingsService.Interfaces;

namespace RVSCockpit.DAL.WebServices
{
    public class DownloadRvsCockpit : RestartableFileDownloadAsync, IDownloadRvs<VersionInfo>
    {
        public DownloadRvsCockpit(ILogService log, ISettingsManager set) : base(log, set)
        {

        }
        /// <summary>
        /// See if nothing was changed on server since download started
        /// </summary>
        /// <param name="versionInfo"></param>
        public bool IsDownloadComplete(VersionInfo versionInfo)
        {
            return RestartableFileDownloadAsync.IsDownloadComplete(versionInfo.NextVersion.UpgradeUrl, this.settings.RvsCockpitDownloadPath);
        }

        /// <summary>
        /// see if its worth to try to download the file again
        /// </summary>
        /// <param name="versionInfo"></param>
        public bool IsDownloadIncomplete(VersionInfo versionInfo)
        {
            return RestartableFileDownloadAsync.IsDownloadIncomplete(versionInfo.NextVersion.UpgradeUrl, this.settings.RvsCockpitDownloadPath);
        }

        /// <summary>
        /// downloads the update file from url to disk
        /// </summary>
        /// <param name="cts"></param>
        /// <param name="versionInfo"></param>
        public void DownloadFile(CancellationToken cts, VersionInfo versionInfo)
        {            
            string downloadFilename = GetDownloadFilename(versionInfo);           
            base.DownloadFile(cts, versionInfo.NextVersion.UpgradeUrl, downloadFilename);
        }

        /// <summary>
        /// Cancel
        /// </summary>
        /// <param name="versionInfo"></param>
        public void RemovePartialDownload(VersionInfo versionInfo)
        {
            FileService.Delete(
                RestartableFileDownloadAsync.GetPathPartFileName(versionInfo.NextVersion.UpgradeUrl, this.settings.RvsCockpitDownloadPath));
        }

        public string GetDownloadFilename(VersionInfo versionInfo)
        {
            return System.IO.Path.Combine(
                      this.settings.RvsCockpitDownloadPath,
                      System.IO.Path.GetFileName(versionInfo.NextVersion.UpgradeUrl));
        }
    }
}
