/*
 * Applies a database update from a local zip. Run unpacks the database file and an update XML into
 * the temp folder, then checks the database file's hash against the one in that XML. It then
 * builds a copy list that depends on the required action, hands destinations to
 * RenameAndAddToDelete and runs the copy. On success the merged version is written as CSV and the
 * temporary counterparts of the deleteList entries are removed; on copy failure CleanupFiles runs
 * instead. Progress from the unzip, hash and copy workers is forwarded with a stage label, and the
 * token is kept in Token for CheckFileHash.
 */
using CommonServiceLocator;
using Infrastructure;
using Infrastructure.FileServices;
using LogServices;
using RVSCockpit.DAL.Events;
using RVSCockpit.DAL.Services;
using RVSCockpit.Models.RVS15Version;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace RVSCockpit.DAL.UpdateRVS
{
    public class UpdateRVS15FromLocal : UpdateRVS15Base
    {
        /// <summary>
        /// Returns the worker's own result when unzip, hash check or copy do not finish, Failed for
        /// a faulty action, and Cancelled if the token fires between the hash check and copying.
        /// Otherwise it returns Finished with the new RvsUpdate as payload. Throws
        /// ArgumentException when workArg has another type, or when a minor update carries
        /// NoStrategy or an unknown strategy.
        /// </summary>
        public override WorkerCompletedResult Run(CancellationToken cts, object workArg)
        {
            // Stored first because CheckFileHash reads Token instead of taking the token as a
            // parameter.
            Token = cts;
            if (!(workArg is UpdateRVS15LocalArgs))
                throw new ArgumentException("workArg is not UpdateRVSArg");
            UpdateRVS15LocalArgs arg = workArg as UpdateRVS15LocalArgs;

            // Entpacken
            ev.GetEvent<UpdateHeaderTextEvent>().Publish(new UpdateHeaderTextEventArgs($"{Path.GetFileName(arg.UpdateZipFilename)} wird entpackt ..."));
            log.Information(LogItem.Create("{@UnzipDownloadPackageEventArgs}", arg));
            // The XML name depends on whether a fresh install is required and on the number in the
            // arguments. Only its file-name part is kept, because the file is extracted by that
            // name and later read from the temp folder by the same name.
            string updateXmlName = Path.GetFileName(DbUpdateInfoServices.GetDownloadFilename("RvsUpdate.xml",
                                                                                arg.DbUpdateInfo.RequiredAction == DbUpdateInfo.DbUpdateActionEnum.Neuinstallation,
                                                                                arg.Reychsnummer));
            // Only the database file and the update XML are extracted, into the same temp folder
            // that tempPath refers to below.
            UnZipArgs unzipArg = new UnZipArgs()
            {
                Password = arg.Password,
                TargetDirectory = RegistryService.GetTempPath(),
                ZipFilename = arg.UpdateZipFilename,
                FilesToExtract = new List<Files4Zip>()
                {
                    new Files4Zip("rvs.fmpur", false),
                    new Files4Zip(updateXmlName, false)
                }
            };
            log.Information(LogItem.Create("{@UnZipArgs}", unzipArg));
            string tempPath = RegistryService.GetTempPath();
            using (IUnZipWrapper unZip = ServiceLocator.Current.GetInstance<IUnZipWrapper>())
            {
                unZip.OnProgressChanged += delegate (object sender, ProgressEventArgs pArgs)
                {
                    RaiseProgressChanged(this, pArgs, DALConstants.Entpacke);
                };
                var ret = unZip.Run(cts, unzipArg);
                log.Information(LogItem.Create("{@WorkerCompletedResult}", ret));
                // entpacken fehlgeschlagen
                if (ret.State != CompletedState.Finished)
                {
                    // Whatever was extracted is removed together with the temp folder before the
                    // unzip result is returned as is.
                    FileService.DeleteFilesAndFoldersRecursively(tempPath);
                    return ret;
                }
            }

            // UpdateInformation
            RvsUpdateInfo updateInfo = RvsUpdateInfo.ToDocument(Path.Combine(tempPath, updateXmlName));
            log.Debug(LogItem.Create("{@RvsUpdateInfo}", updateInfo));

            ev.GetEvent<UpdateHeaderTextEvent>().Publish(new UpdateHeaderTextEventArgs("Integrität der RVS Datenbanken wird geprüft ..."));
            // DateiHash pürfen
            string newRvsPathName = Path.Combine(tempPath, "rvs.fmpur");
            // Must run after the XML is parsed, since the expected hash comes from it; a mismatch
            // yields Failed with a message naming the file.
            WorkerCompletedResult res = CheckFileHash(newRvsPathName, updateInfo.RvsFileHash);
            if (res.State != CompletedState.Finished)
                return res;

            // Last cancellation check: after this point destinations are handed to
            // RenameAndAddToDelete and overwritten.
            if (cts.IsCancellationRequested)
            {
                FileService.DeleteFilesAndFoldersRecursively(tempPath);
                return new WorkerCompletedResult(CompletedState.Cancelled, null);
            }

            // Dateiliste für kopieren erstellen
            FileCopyList filesToCopy = new FileCopyList();
            RvsVersion localVersion = RvsVersion.ReadFromCsv(registry.RVSPath);
            // The new version is built from the update XML and combined with the installed version
            // read from the CSV; it is written back only after the copy succeeds.
            RvsUpdate newRvsVersion = new RvsUpdate(updateInfo);
            newRvsVersion.SetRvsUpdate(localVersion);

            bool backupOriginalNecessary = false;
            switch (arg.DbUpdateInfo.RequiredAction)
            {
                // Returns before any destination file is touched.
                case DbUpdateInfo.DbUpdateActionEnum.Fehlerhaft:
                    return new WorkerCompletedResult(CompletedState.Failed, null, "Fehler im Programm. Bitte Support verständigen.");
                // A fresh install sets no backup flag; the alternate slot is filled from an older
                // installation's database when that file exists, otherwise with another copy of
                // the new one.
                case DbUpdateInfo.DbUpdateActionEnum.Neuinstallation:
                    filesToCopy.Add(new FileCopyArg(newRvsPathName, settings.RvsDbFullPath)); // rvs.fmpur => RVS18\
                    // wenn eine Installation v17 vorhanden ist, kopiere deren rvs.fmpur als rvsAlt,
                    // ansonsten die neue rvs.fmpur.
                    string reychsPath17 = "C:\\ProgramData\\Branelin\\ReychsPC\\RVS17";
                    if (FileService.Exists(Path.Combine(reychsPath17, "rvs.fmpur")))
                        filesToCopy.Add(new FileCopyArg(Path.Combine(reychsPath17, "rvs.fmpur"), settings.RvsAltFullPath, true, true));
                    else
                        filesToCopy.Add(new FileCopyArg(newRvsPathName, settings.RvsAltFullPath, true, false));
                    break;
                case DbUpdateInfo.DbUpdateActionEnum.GrosserUpdate:
                    filesToCopy.Add(new FileCopyArg(newRvsPathName, settings.RvsDbFullPath));     // rvs.fmpur => RVS18\
                    backupOriginalNecessary = true;
                    break;
                case DbUpdateInfo.DbUpdateActionEnum.KleinereUpdates:
                    // Both accepted strategies produce the same copy entry and backup flag; only
                    // NoStrategy or an unlisted value is rejected.
                    switch (arg.DbUpdateInfo.RemoteVersion.RvsUpdateStrategy)
                    {
                        case RvsUpdate.UpdateStrategy.ProgramLocalUpdateOnly:
                            filesToCopy.Add(new FileCopyArg(newRvsPathName, settings.RvsDbFullPath));     // rvs.fmpur => RVS18\
                            backupOriginalNecessary = true;
                            break;
                        case RvsUpdate.UpdateStrategy.ProgramLocalAndRemoteUpdateOnOwnRayn:
                            filesToCopy.Add(new FileCopyArg(newRvsPathName, settings.RvsDbFullPath));     // rvs.fmpur => RVS18\
                            backupOriginalNecessary = true;
                            break;
                        case RvsUpdate.UpdateStrategy.NoStrategy:
                        default:
                            throw new ArgumentException("RvsUpdate.UpdateStrategy falsch", "arg.DbUpdateInfo.RemoteVersion");
                    }
                    break;
            }

            // The backup entry copies from the temporary name of the live database to the
            // alternate path and goes first in the list. Example for a large update: the list
            // becomes [tmp(RvsDbFullPath) → RvsAltFullPath, rvs.fmpur → RvsDbFullPath].
            if (backupOriginalNecessary)
                filesToCopy.Insert(0, new FileCopyArg(getTmpName(settings.RvsDbFullPath), settings.RvsAltFullPath));

            // Every destination of an entry whose source is not kept goes to RenameAndAddToDelete
            // before copying starts.
            foreach (FileCopyArg fileCopy in filesToCopy)
                if (fileCopy.KeepSourceFile == false)
                    RenameAndAddToDelete(fileCopy.DestinationFilename);
            log.Information(LogItem.Create("Files to copy: {@FilesToCopy}", filesToCopy));

            // kopieren der Files
            ev.GetEvent<UpdateHeaderTextEvent>().Publish(new UpdateHeaderTextEventArgs("Neue RVS Datenbanken werden bereitgestellt ..."));
            using (FileCopy copy = ServiceLocator.Current.GetInstance<FileCopy>())
            {
                copy.OnProgressChanged += delegate (object sender, ProgressEventArgs pArgs)
                {
                    RaiseProgressChanged(this, pArgs, DALConstants.Kopiere);
                };
                var ret = copy.Run(cts, filesToCopy);
                if (ret.State != CompletedState.Finished)
                {
                    // On a failed or cancelled copy the version CSV is not rewritten, and the copy
                    // worker's result is returned.
                    CleanupFiles();
                    return ret;
                }
            }

            // The version is recorded only after the whole copy list finished.
            newRvsVersion.SaveAsCsv(registry.RVSPath);
            CleanupFilesTempFiles();
            return new WorkerCompletedResult(CompletedState.Finished, newRvsVersion);
        }

        /// <summary>
        /// Deletes the temporary-name counterpart of each path in deleteList, not the path itself.
        /// </summary>
        private void CleanupFilesTempFiles()
        {
            foreach (var file in deleteList)
            {
                FileService.Delete(getTmpName(file));
            }
        }

        /// <summary>
        /// Hashes the file with the FileHash worker using the stored Token. A hash run that does
        /// not finish is returned with Payload set to false. Otherwise the payload string is
        /// compared to expectedHash by exact, case-sensitive equality, so the same hash written in
        /// other letter case counts as a mismatch.
        /// </summary>
        private WorkerCompletedResult CheckFileHash(string filename, string expectedHash)
        {
            using (FileHash hash = ServiceLocator.Current.GetInstance<FileHash>())
            {
                FileHashArg arg = new FileHashArg() { FileToHash = filename };
                hash.OnProgressChanged += delegate (object sender, ProgressEventArgs pArgs)
                {
                    RaiseProgressChanged(this, pArgs, DALConstants.VerifyHash);
                };
                var ret = hash.Run(Token, arg);
                if (ret.State != CompletedState.Finished)
                {
                    ret.Payload = false;
                    return ret;
                }

                if ((string)ret.Payload != expectedHash)
                    return new WorkerCompletedResult(CompletedState.Failed, null, $"Prüfsumme von {Path.GetFileName(filename)} unerwartet.");

                return new WorkerCompletedResult(CompletedState.Finished, null);
            }
        }
    }
}
