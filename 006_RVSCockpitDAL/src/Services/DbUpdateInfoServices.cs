/*
 * Works out whether the local database needs an update and, when online, fetches the server's
 * update description to choose a download strategy. GetUpdateInfo first calls CheckForUpdate,
 * which turns file-existence checks under the RVS path into an action through RuleEngine.
 * NoUpdateNeeded, DontCheckForUpdate, CantUpdate and unexpected actions return before any network
 * access. The other actions download the remote description into a ".remote" file beside the local
 * copy. That copy is compared by version and database date with the previous local one, which it
 * then replaces, while the zip and the partial download state are kept or removed. Services live
 * in static fields that SetLogAndRegistry fills lazily, so it must run before any of them is used.
 */
using Infrastructure.FileServices;
using LogServices;
using RVSCockpit.DAL.WebServices;
using RVSCockpit.Models.RVS15Version;
using SettingsService.Interfaces;
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace RVSCockpit.DAL.Services
{
    public class DbUpdateInfoServices
    {
        public const string ZipExtension = "zip";
        public const string FnUpdateXml = "RvsUpdate.xml";
        public const string FnDownloadZip = "RvsDb.zip";
        private const string MsgGesamtauszug = "Zuerst muss ein Gesamtauszug der Reychsaktualisierung aus AVS geladen werden.";

        /// <summary>
        /// Shared by all calls and assigned only while still null, so the first instances resolved
        /// stay in use for the lifetime of the class.
        /// </summary>
        private static ILogService log;
        private static IRegistryService registry;
        private static ISettingsManager settings;
        private static IDownloadFileSync downloadFile;
        private static IDownloadRvs<DbUpdateInfo> rvsDownload;

        /// <summary>
        /// Each field is resolved at most once. If no locator provider is set, the fields stay
        /// null, so a provider must be set before the first call to GetUpdateInfo.
        /// </summary>
        private static void SetLogAndRegistry()
        {
            if (CommonServiceLocator.ServiceLocator.IsLocationProviderSet)
            {
                if (log == null)
                    log = CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogService>();
                if (registry == null)
                    registry = CommonServiceLocator.ServiceLocator.Current.GetInstance<IRegistryService>();
                if (settings == null)
                    settings = CommonServiceLocator.ServiceLocator.Current.GetInstance<ISettingsManager>();
                if (downloadFile == null)
                    downloadFile = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDownloadFileSync>();
                if (rvsDownload == null)
                    rvsDownload = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDownloadRvs<DbUpdateInfo>>();

            }
        }
        /// <summary>
        /// Server installations get NoUpdateNeeded without touching the file system. Otherwise the
        /// presence of rvs.fmpur, rvsversion.csv and a complete AVS extract decides the action.
        /// </summary>
        private static DbUpdateInfo.DbUpdateActionEnum CheckForUpdate(string pathToRvs)
        {
            SetLogAndRegistry();

            if (registry.InstallationType == InstallationTypeEnum.Server)
            {
                    return DbUpdateInfo.DbUpdateActionEnum.NoUpdateNeeded;
            }

            var fnRvsFmpUr = Path.Combine(pathToRvs, "rvs.fmpur");
            var fnRvsVersion = Path.Combine(pathToRvs, "rvsversion.csv");
            var fnRvsUpdate = Path.Combine(pathToRvs, "rvsupdate.csv");
            var rvsFmpur = FileService.Exists(fnRvsFmpUr);

            string fnAvsUpdateInfo = settings.AvsUpdateFn;
            var avsUpdateXmlExists = FileService.Exists(fnAvsUpdateInfo);

            // The AVS update file counts only when its scope is the complete extract (Gesamt); a
            // partial extract is treated as absent.
            if (avsUpdateXmlExists)
                avsUpdateXmlExists = UpdateInfo.ReadFromFile(fnAvsUpdateInfo).Umfang == AnforderungUmfangEnum.Gesamt;

            var rvsUpdateCsvExists = FileService.Exists(fnRvsUpdate);
            var rvsVersionCsvExists = FileService.Exists(fnRvsVersion);
            if (avsUpdateXmlExists && UpdateInfo.ReadFromFile(fnAvsUpdateInfo).Umfang != AnforderungUmfangEnum.Gesamt)
            {
                avsUpdateXmlExists = false;
            }
            return RuleEngine(rvsFmpur, rvsUpdateCsvExists, rvsVersionCsvExists, avsUpdateXmlExists);
        }
        /// <summary>
        /// Builds the DbUpdateInfo the caller acts on: RequiredAction from CheckForUpdate,
        /// InstalledVersion from rvsversion.csv, and DownloadStrategy, DownloadUrl and
        /// FnZipDownloaded from the server description. The caller attributes are only passed to
        /// the first log entry.
        /// </summary>
        public static DbUpdateInfo GetUpdateInfo([CallerFilePath] string sourceFile = null,
            [CallerMemberName] string sourceMember = null,
            [CallerLineNumber] int sourceLine = 0)
        {
            SetLogAndRegistry();
            log.Information(LogItem.Create("Calling GetUpdateInfo"), sourceFile, sourceMember, sourceLine);
            var ReychsNr = settings.Reych.Reychsnummer;

            DbUpdateInfo dbUpdateInfo = new DbUpdateInfo()
            {
                RequiredAction = CheckForUpdate(registry.RVSPath),
                RemoteVersion = new RvsUpdate(),
                InstalledVersion = new RvsVersion()
            };
            RvsUpdateInfo dbUpdateInfoXml = null;
            // NotForND is the default and is kept only by the early returns below and by a
            // NotFound answer from the server.
            dbUpdateInfo.DownloadStrategy = DbUpdateInfo.DbDownloadStrategyEnum.NotForND;
            switch (dbUpdateInfo.RequiredAction)
            {
                case DbUpdateInfo.DbUpdateActionEnum.NoUpdateNeeded:
                case DbUpdateInfo.DbUpdateActionEnum.DontCheckForUpdate:
                    return dbUpdateInfo;
                // Unlike the returning cases, this one and the two below go on to the network
                // check, so the CompleteOnly strategy set here can still be replaced.
                case DbUpdateInfo.DbUpdateActionEnum.CompleteUpdate: //Gesamtauszug fehlt, rvs.fmpur fehlt
                    dbUpdateInfo.Message = MsgGesamtauszug;
                    dbUpdateInfo.DownloadStrategy = DbUpdateInfo.DbDownloadStrategyEnum.CompleteOnly;
                    break;
                case DbUpdateInfo.DbUpdateActionEnum.CantUpdate: //rvs.fmpur fehlt
                    dbUpdateInfo.Message = "Datenbank rvs.fmpur fehlt. Bitte aus Sicherung wiederherstellen.";
                    return dbUpdateInfo;
                case DbUpdateInfo.DbUpdateActionEnum.DownloadFull: //rvs.fmpur fehlt, Gesamtauszug vorhanden
                    break;
                case DbUpdateInfo.DbUpdateActionEnum.CheckForUpdate: //rvs.fmpur vorhanden, rvsversion.csv vorhanden
                    break;
                default: //Programmier-Fehler, nicht alle DbUpdateActionEnum abgefragt
                    dbUpdateInfo.RequiredAction = DbUpdateInfo.DbUpdateActionEnum.Error;                   
                    dbUpdateInfo.Message = "Es ist ein Fehler aufgetreten.";
                    return dbUpdateInfo;
            }

            // Always false here; it is passed on to the filename and URL helpers.
            bool reychsSpezifisch = false;
            // The installed version is logged and later handed to RemoteVersion.SetRvsUpdate.
            dbUpdateInfo.InstalledVersion = RvsVersion.ReadFromCsv(registry.RVSPath);
            log.Information(LogItem.Create("{@RvsVersion}", dbUpdateInfo.InstalledVersion));

            // Without a network the local description file is left untouched and no download is
            // offered.
            if (!WebServices.NetworkStatus.IsAvailable)
            {
                dbUpdateInfo.DownloadStrategy = DbUpdateInfo.DbDownloadStrategyEnum.NoDownload;
                dbUpdateInfo.Message = "Keine Internetverbindung";
                return dbUpdateInfo;
            }

            // Local copy of the last accepted description, e.g. RvsUpdate.xml becomes
            // Rvs17DownloadPath\RvsUpdate_Uhuversum.xml. Its directory is created first so the
            // later Move has a target folder.
            var dbUpdateXmlFn = GetDownloadFilename(FnUpdateXml, reychsSpezifisch, ReychsNr);

            FileService.CreateDirectoryIfNotExists(Path.GetDirectoryName(dbUpdateXmlFn));
            if (FileService.Exists(dbUpdateXmlFn))
            {
                // The previous local description is the baseline for the comparison below; null
                // means there is nothing to compare with.
                dbUpdateInfoXml = RvsUpdateInfo.ToDocument(dbUpdateXmlFn);
            }

            var dbUpdateFn = GetDownloadFilename(FnDownloadZip, reychsSpezifisch, ReychsNr);

            var rvsDbUpdateInfoUrl = GetDownloadUrl(settings.DownloadBaseUri, FnUpdateXml, reychsSpezifisch, ReychsNr);

            var resp = new DownloadFileResponse(DownloadFileResponse.DownloadResultCode.Error, "Unerwarteter Fehler");
            // The fresh description goes to a sibling file, e.g. RvsUpdate_Uhuversum.remote, so
            // the local baseline survives until the comparison is done.
            string remoteDbUpdateXmlFn = Path.ChangeExtension(dbUpdateXmlFn, "remote");
            resp = downloadFile.DownloadFile(rvsDbUpdateInfoUrl, remoteDbUpdateXmlFn);
            log.Information(LogItem.Create("{@DownloadFileSyncResponse}", resp));


            if (resp.StatusCode == DownloadFileResponse.DownloadResultCode.OK)
            {
                var remoteDbUpdateXml = RvsUpdateInfo.ToDocument(remoteDbUpdateXmlFn);
                // The server folder from the description is joined with the local zip name, e.g.
                // "<DownloadUrlToDb>/RvsDb_Uhuversum.zip".
                dbUpdateInfo.DownloadUrl = remoteDbUpdateXml.DownloadUrlToDb + "/" + Path.GetFileName(dbUpdateFn);
                log.Information(LogItem.Create("{remoteDbUpdateXmlFn}\nRemote: {@RvsUpdateInfo}", remoteDbUpdateXmlFn, remoteDbUpdateXml));
                log.Information(LogItem.Create("{dbUpdateXmlFn}\nLocal: {@DbUpdateInfo}", dbUpdateXmlFn, dbUpdateInfo));
                dbUpdateInfo.RemoteVersion = new RvsUpdate(remoteDbUpdateXml);
                dbUpdateInfo.RemoteVersion.SetRvsUpdate(dbUpdateInfo.InstalledVersion);
                dbUpdateInfo.FnZipDownloaded = dbUpdateFn;

                if (dbUpdateInfoXml != null)
                {
                    // A higher version or a newer database date invalidates everything downloaded
                    // so far. The old zip, the old description and any partial download state are
                    // dropped, and a full download is requested.
                    if (remoteDbUpdateXml.Version > dbUpdateInfoXml.Version || remoteDbUpdateXml.RvsDbDate > dbUpdateInfoXml.RvsDbDate)
                    {
                        FileService.Delete(dbUpdateFn);
                        FileService.Delete(dbUpdateXmlFn);
                        rvsDownload.RemovePartialDownload(dbUpdateInfo);
                        FileService.Move(remoteDbUpdateXmlFn, dbUpdateXmlFn);
                        dbUpdateInfo.DownloadStrategy = DbUpdateInfo.DbDownloadStrategyEnum.CompleteOnly; //Datenumfang oder update.dbUpdateInfo. weicht ab;
                    }
                    else
                    {
                        // Same or older remote data: the remote description still replaces the
                        // local one, and the strategy depends on what the earlier run left behind.
                        FileService.Delete(dbUpdateXmlFn);
                        FileService.Move(remoteDbUpdateXmlFn, dbUpdateXmlFn);
                        if (FileService.Exists(dbUpdateFn))
                        {
                            // A zip that is already fully present is reused.
                            dbUpdateInfo.DownloadStrategy = DbUpdateInfo.DbDownloadStrategyEnum.PatchOnly; //Versionskonflikt, 2. Downloadlauf als patch.zip und vorhandenen Download übernehmen
                            dbUpdateInfo.FnZipDownloaded = dbUpdateFn;
                        }
                        else
                        {
                            // With no zip yet, an unfinished download is resumed if the download
                            // service reports one; otherwise the download starts over.
                            if (rvsDownload.IsDownloadIncomplete(dbUpdateInfo))
                                dbUpdateInfo.DownloadStrategy = DbUpdateInfo.DbDownloadStrategyEnum.DownloadIncomplete; //Download sofort fortsetzen
                            else
                                dbUpdateInfo.DownloadStrategy = DbUpdateInfo.DbDownloadStrategyEnum.CompleteOnly; //update.dbUpdateInfo. ist jetzt anders, neu machen
                        }
                    }

                }
                else
                {
                    // No baseline exists, so any leftover zip or partial download cannot be
                    // matched and is discarded before a full download.
                    FileService.Delete(dbUpdateFn);
                    FileService.Delete(dbUpdateXmlFn);
                    FileService.Move(remoteDbUpdateXmlFn, dbUpdateXmlFn);
                    rvsDownload.RemovePartialDownload(dbUpdateInfo);
                    dbUpdateInfo.DownloadStrategy = DbUpdateInfo.DbDownloadStrategyEnum.CompleteOnly;
                    //update.dbUpdateInfo nicht vorhanden, download komplett
                }
                log.Information(LogItem.Create("{@DbUpdateInfo}", dbUpdateInfo));
                return dbUpdateInfo;
            }
            else
            {
                // NotFound means the server has no description for this installation. The message
                // names the first installation when the action is DownloadFull.
                if (resp.StatusCode == DownloadFileResponse.DownloadResultCode.NotFound)
                {
                    dbUpdateInfo.DownloadStrategy = DbUpdateInfo.DbDownloadStrategyEnum.NotForND;
                    if (dbUpdateInfo.RequiredAction == DbUpdateInfo.DbUpdateActionEnum.DownloadFull)
                        dbUpdateInfo.Message = "Die Bereitstellungsinformation für die Erst-Installation ihres Reyches wurde nicht gefunden.\nWenden Sie sich bitte an die Datenzentrale";
                    else
                        dbUpdateInfo.Message = "Die Bereitstellungsinformation wurde nicht gefunden.\nWenden Sie sich bitte an die Datenzentrale";
                }
                else
                {
                    // Any other failure passes the downloader's own message through and offers no
                    // download.
                    dbUpdateInfo.Message = resp.Message;
                    dbUpdateInfo.DownloadStrategy = DbUpdateInfo.DbDownloadStrategyEnum.NoDownload;
                }
                log.Information(LogItem.Create("{@DbUpdateInfo}", dbUpdateInfo));

                return dbUpdateInfo;
            }
        }

        /// <summary>
        /// Rules are checked in this order: no rvs.fmpur and no complete extract gives
        /// CompleteUpdate; no rvs.fmpur but an extract gives DownloadFull; rvs.fmpur without
        /// rvsversion.csv gives DontCheckForUpdate; otherwise CheckForUpdate. For example, (true,
        /// false, false, false) gives DontCheckForUpdate.
        /// </summary>
        protected static DbUpdateInfo.DbUpdateActionEnum RuleEngine(bool rvsFmpur, bool rvsUpdateCsv, bool rvsVersionCsv, bool avsAuszugAllExists)
        {
            if (!rvsFmpur && !avsAuszugAllExists)
                return DbUpdateInfo.DbUpdateActionEnum.CompleteUpdate;
            if (!rvsFmpur)
                return DbUpdateInfo.DbUpdateActionEnum.DownloadFull;
            if (!rvsVersionCsv)
                return DbUpdateInfo.DbUpdateActionEnum.DontCheckForUpdate;
            return DbUpdateInfo.DbUpdateActionEnum.CheckForUpdate;
        }

        /// <summary>
        /// Joins the base URI and the local file name with "/", treating a null base as empty. For
        /// example, base "B" and RvsUpdate.xml give "B/RvsUpdate_Uhuversum.xml"; a null base gives
        /// "/RvsUpdate_Uhuversum.xml".
        /// </summary>
        private static string GetDownloadUrl(string baseUri, string fn, bool reychsSpezifisch, int reychsNr)
        {
            var dbFilename = Path.GetFileName(GetDownloadFilename(fn, reychsSpezifisch, reychsNr));
            return (baseUri ?? "") + "/" + dbFilename;
        }

        /// <summary>
        /// Inserts the suffix before the extension and places the file in Rvs17DownloadPath, e.g.
        /// RvsDb.zip becomes Rvs17DownloadPath\RvsDb_Uhuversum.zip. It is public and may run before
        /// SetLogAndRegistry, so it resolves settings itself.
        /// </summary>
        public static string GetDownloadFilename(string fn, bool IsReychsSpecific, int ReychsNr)
        {
            if (settings == null)
                settings = CommonServiceLocator.ServiceLocator.Current.GetInstance<ISettingsManager>();
            var reychNr = "";
            reychNr = "_Uhuversum";
            return Path.Combine(settings.Rvs17DownloadPath, Path.ChangeExtension(Path.GetFileNameWithoutExtension(fn) + reychNr, Path.GetExtension(fn)));
        }
    }
}
