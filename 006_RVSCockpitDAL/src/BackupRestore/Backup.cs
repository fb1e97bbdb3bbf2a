/*
 * Produces one backup. The run is rejected if a process named rvs17.exe is open, if the database
 * file is missing, or if the target folder is absent or short of space. Otherwise BackupId.xml is
 * written into the temp folder and zipped there with the database files, and the zip is copied to
 * the target folder. Progress from the zip and copy workers is forwarded under the steps Packe and
 * Kopiere. A failure in either worker deletes the files made so far, and only a finished copy
 * stores the identifier as settings.LastBackup.
 */
using Infrastructure.FileServices;
using LogServices;
using RVSCockpit.DAL.Services;
using RVSCockpit.Models.Backup;
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using static RVSCockpit.Models.Backup.BackupIdentifier;
using RVSCockpit.DAL.Events;
using Infrastructure.Services;

namespace RVSCockpit.DAL.BackupRestore
{
    public class Backup : ProgressWorker
    {
        /// <summary>
        /// Throws only for a wrong argument type. The early checks return a Failed result, and the
        /// later steps return the zip or copy worker's own result.
        /// </summary>
        public override WorkerCompletedResult Run(CancellationToken cts, object workArg)
        {
            Token = cts;
            if (!(workArg is BackupArg))
            {
                throw new ArgumentException("workArg has invalid type");
            }
            BackupArg arg = (BackupArg)workArg;
            log.Information("{@BackupArg}", arg);
            if (FileService.IsProcessOpen("rvs17.exe"))
            {
                return ShowErrorMessage("Bitte zuerst RVS schliessen.");
            }

            string fnFmpurFull = settings.RvsDbFullPath;
            FileInfo fileInfo = FileService.GetFileInfo(fnFmpurFull);
            if (!fileInfo.Exists)
            {
                return ShowErrorMessage($"Datei rvs.fmpur im Verzeichnis {registry.RVSPath} nicht gefunden.");
            }
            // Only the size of rvs.fmpur enters the space check below; rvsAlt.fmpur is zipped but
            // not measured.
            long rvsSize = fileInfo.Length;

            // Vor Sicherung sicherstellen, daß das Verzeichnis existiert und genug Platz frei ist 
            if (!Directory.Exists(arg.PathToBackup))
            {
                return ShowErrorMessage($"Das Verzeichnis {arg.PathToBackup} wurde nicht gefunden. Ist der USB Stick angeschlossen?");
            }
            DriveInfo backupDrive = new DriveInfo(arg.PathToBackup);
            // wir zippen rvs.fmpur und rvsAlt.fmpur, reservieren 20% für Verzeichniseinträge, Overhead, etc.
            // da zipfile nicht im Voraus weiß wie groß es wird.
            long minFreeSpace = Math.Max((rvsSize * 6) / 5, 209715200L);
            // TotalFreeSpace is all free space on the drive, not the amount left to the current
            // user under disk quotas.
            long freeSpace = backupDrive.TotalFreeSpace;
            log.Information($"{arg.PathToBackup} Freespace: {FileSizeConverter.Format(freeSpace)}, Min Free Space required: {FileSizeConverter.Format(minFreeSpace)}");
            if (freeSpace < minFreeSpace)
            {
                return ShowErrorMessage($"Für die Sicherung ist nicht genug Platz auf {arg.PathToBackup}.");
            }

            string directoryZip = RegistryService.GetTempPath();                       // Directory mit der Zip-file = %Temp%
            string fnBackupId = Path.Combine(directoryZip, "BackupId.xml");            // BackupId.xml
            DateTime now = DateTime.Now;
            // The timestamp in the name has one-second resolution; the rvs- prefix and .zip
            // extension are what GetBackupItemModelList searches for.
            string zipFilename = $"rvs-{now.ToString("yyyyMMddHHmmss")}.zip";  // rvs-yyyymmddhhmmss.zip
            string fnBackupZipLocal = Path.Combine(directoryZip, zipFilename);              // rvs-yyyymmddhhmmss.zip in %Temp%
            string fnBackupZipUsb = Path.Combine(arg.PathToBackup, zipFilename);            // rvs-yyyymmddhhmmss.zip auf USB stick

            // Backup_ID in %Temp% erstellen
            BackupIdentifier backupId = BackupIdentifier.Create(settings.Reych);
            // The identifier records the database file's last update timestamp, read before
            // zipping.
            backupId.RvsTimeStamp = FileService.GetLastUpdateTimestamp(fnFmpurFull);
            // BackupId.xml must exist before the zip step, because the zip picks it up by its
            // path.
            FileService.WriteAllText(fnBackupId, backupId.ToXmlString());

            // zip-Datei auf %Temp% erstellen mit rvs.fmpur, rvsAlt.fmpur und BackupId.xml
            List<Files4Zip> files = Files4Zip.Create(new string[] { fnBackupId, fnFmpurFull, settings.RvsAltFullPath });
            files.Add(new Files4Zip(settings.RvsVersionFilename, true)); // wenn die Datei nicht existiert, ist das kein Fehler!
            var zipArgs = new ZipArgs
            {
                Comment = arg.Comment,
                Password = "",
                ZipFilename = fnBackupZipLocal,
                FilesToZip = files
            };
            log.Information("{@ZipArgs}", zipArgs);
            using (ZipWrapper zipWrapper = new ZipWrapper())
            {
                zipWrapper.OnProgressChanged += (sender, args) =>
                {
                    args.CurrentStep = "Packe"; // neuen Schritt "Packe"
                    RaiseProgressChanged(this, args, "Packe");
                };
                // Any state other than Finished stops the backup here, so no copy starts and
                // LastBackup keeps its old value.
                WorkerCompletedResult zipResult = zipWrapper.Run(cts, zipArgs);
                if (zipResult.State != CompletedState.Finished)
                {
                    // Zipdatei löschen bei allen Fehlschlägen
                    FileService.Delete(fnBackupId);
                    FileService.Delete(fnBackupZipLocal);
                    log.Error("{@WorkerCompletedResult}", zipResult);
                    return zipResult;  // Weiterverarbeitung macht keinen Sinn
                }
            }

            // transfer the zipFile to Backup location
            FileCopyList list = new FileCopyList
            {
                new FileCopyArg(fnBackupZipLocal, fnBackupZipUsb, true, false)
            };
            using (FileCopy copyFile = new FileCopy())
            {
                copyFile.OnProgressChanged += delegate (object sender, ProgressEventArgs args)
                {
                    RaiseProgressChanged(this, args, "Kopiere"); // Beim Schritt "Kopiere" bleiben
                };
                WorkerCompletedResult copyFileResult = copyFile.Run(cts, list);
                // After a copy that did not finish, the identifier file, the temp zip and any
                // partial zip on the stick are deleted, and the copy's result is still returned
                // below.
                if (copyFileResult.State != CompletedState.Finished)
                {
                    FileService.Delete(fnBackupId);
                    FileService.Delete(fnBackupZipLocal);
                    FileService.Delete(fnBackupZipUsb);
                }
                else
                {
                    // save last Backup informations
                    settings.LastBackup = backupId;
                    // LastBackup changes only on this path, so it names the last backup whose copy
                    // finished.
                    settings.Save();
                }
                log.Information("{@WorkerCompletedResult}", copyFileResult);
                return copyFileResult;
            }
        }

        /// <summary>
        /// Builds the Failed result for the early checks: no data object, and the message passed as
        /// the third argument.
        /// </summary>
        private WorkerCompletedResult ShowErrorMessage(string msg)
        {
            return new WorkerCompletedResult(CompletedState.Failed, null, msg);
        }
    }
}
