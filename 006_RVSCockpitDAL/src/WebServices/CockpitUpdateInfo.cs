/*
 * Works out whether a newer cockpit version exists and how far its download has got. GetUpdateInfo
 * fetches a version XML file from an update server into the temp folder and parses it into a
 * VersionInfo. It records a status code for success, failure or no internet, and always stamps the
 * installed version of the running program. GetInstallationStatus then takes that VersionInfo and
 * asks the registered IDownloadRvs<VersionInfo> whether the package is already complete or partly
 * on disk. Both methods depend on the CommonServiceLocator being set up first.
 */
using System;
using System.Net;
using System.IO;
using LogServices;
using CommonServiceLocator;
using Infrastructure.FileServices;
using RVSCockpit.Models.CockpitVersion;
using System.Reflection;
using System.Diagnostics;

namespace RVSCockpit.DAL.WebServices
{
    public class CockpitUpdateInfo
    {
        /// <summary>
        /// Several names share one value. For example ReadyToInstall, MANDATORY and
        /// InstallationRequired are all 1, so a switch or ToString cannot tell them apart. The
        /// values are not contiguous: 5 sits between 3 and 9, and 99 is the fallback.
        /// </summary>
        public enum InstallationStatus
        {
            NothingToDo = 0,
            InstallationRequired = 1,
            PartDownloadPending = 2,
            DownloadRequired = 3,
            NoInternet = 9,
            UnkownState = 99,
            NoUpdateChecked = 5,
            NoUpdateAvailable = NothingToDo,
            ReadyToInstall = InstallationRequired, MANDATORY = InstallationRequired,
            ParitialDownload = PartDownloadPending, FEATURE = PartDownloadPending,
            PartialDownloadCorrupt = DownloadRequired, OPTIONAL = DownloadRequired,
            ErrorRetrievingInfo = NoInternet,
            Undefined = UnkownState, ERROR_DATA_MISSING = UnkownState
        }


        /// <summary>
        /// The checks run in a fixed order: service locator, newer version, complete download,
        /// partial download. The first match decides the result, so a finished download is reported
        /// as InstallationRequired even if a part file also exists.
        /// </summary>
        public static CockpitUpdateInfo.InstallationStatus GetInstallationStatus(VersionInfo versionInfo)
        {
            // Without a locator there is no download client to ask, so the state cannot be
            // determined.
            if (!ServiceLocator.IsLocationProviderSet)
            {
                return CockpitUpdateInfo.InstallationStatus.UnkownState;
            }
            var client = ServiceLocator.Current.GetInstance<IDownloadRvs<VersionInfo>>();
            if (versionInfo.IsNewerVersionAvailable == false)
            {
                return InstallationStatus.NothingToDo;
            }
            if (client.IsDownloadComplete(versionInfo))
            {
                return InstallationStatus.InstallationRequired;
            }
            if (client.IsDownloadIncomplete(versionInfo))
            {
                return InstallationStatus.PartDownloadPending;
            }
            // The newer version is known but nothing usable is on disk.
            return InstallationStatus.DownloadRequired;



        }

        /// <summary>
        /// Returns null when no service locator is set. Otherwise it returns a VersionInfo whose
        /// StatusCode tells the caller whether the download and parse worked.
        /// </summary>
        public static VersionInfo GetUpdateInfo(InstallationTypeEnum iType,
            string upgradeBaseUri)
        {
            ILogService log = null;
            IDownloadFileSync dl = null;
            if (ServiceLocator.IsLocationProviderSet)
            {
                log = ServiceLocator.Current.GetInstance<ILogService>();
                dl = ServiceLocator.Current.GetInstance<IDownloadFileSync>();
            }
            else
            {
                return null;
            }

            // Any installation type other than the two handled below keeps this name.
            var remoteXmlFileName = "dummy.xml";
            switch (iType)
            {
                case InstallationTypeEnum.Velnevia:
                    remoteXmlFileName = "VersionVelneviaPC.xml";
                    break;
                case InstallationTypeEnum.RVSAussenstelle:
                    remoteXmlFileName = "VersionAussenstelle.xml";
                    break;
            }
            // Plain concatenation, so upgradeBaseUri must already end with a separator. A base
            // ending in "/" plus Velnevia gives ".../VersionVelneviaPC.xml".
            var uri = upgradeBaseUri + remoteXmlFileName;
            // The temp file has the same name on every call, so each check overwrites the previous
            // copy.
            var filename = Path.Combine(Path.GetTempPath(), remoteXmlFileName);
            var versionInfo = new VersionInfo();

            if ((NetworkStatus.IsAvailable))
            {
                try
                {
                    dl.DownloadFile(uri, filename);

                    if (!FileService.Exists(filename))
                    {
                        log?.Error(LogItem.Create(filename + " not found"));
                        versionInfo.StatusCode = VersionInfo.VersionInfoStatus.Failed;
                    }
                    else
                    {
                        // Parsing replaces the empty VersionInfo, so StatusCode has to be set
                        // after this line, not before.
                        versionInfo = VersionInfo.ToDocument(filename);
                        versionInfo.StatusCode = VersionInfo.VersionInfoStatus.OK;

                        // Version of available Update currently to be downloaded
                        log?.Information(LogItem.Create("Version to Download: " + versionInfo.NextVersion.Value));
                        var settingsManager = ServiceLocator.Current.GetInstance<SettingsService.Interfaces.ISettingsManager>();
                        // With the test download source the package URL is rewritten, so later
                        // download and completeness checks use the test location.
                        if (settingsManager.DownloadSource == SettingsService.DownloadSourceEnum.Test)
                            versionInfo.NextVersion.UpgradeUrl = settingsManager.TranslateUriToTest(versionInfo.NextVersion.UpgradeUrl);
                    }
                }
                catch (WebException we)
                {
                    log?.Error(we, LogItem.Create("Fehler beim Download"));
                    versionInfo.StatusCode = VersionInfo.VersionInfoStatus.Failed;
                }
                catch (Exception ex)
                {
                    log?.Error(ex, LogItem.Create("Download error"));
                    versionInfo = new VersionInfo();
                    versionInfo.StatusCode = VersionInfo.VersionInfoStatus.Failed;
                }
            }
            else
            {
                // No download is attempted while offline; the version stamping below still runs.
                versionInfo.StatusCode = VersionInfo.VersionInfoStatus.NoInternet;
            }

            // Runs on every path, including failures, so callers always get ProductVersion and
            // InstalledVersion.
            var assy = Assembly.GetEntryAssembly();
            if (assy != null)
            {
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(assy.Location);
                versionInfo.ProductVersion = fvi.ProductVersion;
                var version = assy.GetName().Version;
                versionInfo.InstalledVersion = string.Format($"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}");
            }
            else
            {

                // Used when there is no managed entry assembly.
                versionInfo.ProductVersion = "0.0.0";
                versionInfo.InstalledVersion = "0.0.0";
            }

            return versionInfo;
        }
    }
}
