/*
 * Reads backup zips made by Backup and restores from them. Run uses a service-located unzip worker
 * to extract rvs.fmpur, rvsAlt.fmpur and rvsversion.csv into the RVS directory. It then rebuilds
 * the update CSV from the version file, or deletes it. GetBackupItemModelList lists the backups in
 * a folder with their sizes and the drive's free space, and ValidateRestore compares a zip's
 * BackupId.xml with this installation. Run does not call ValidateRestore, so callers that want the
 * check must run it first.
 */
using CommonServiceLocator;
using Infrastructure.FileServices;
using Infrastructure.Services;
using Ionic.Zip;
using LogServices;
using RVSCockpit.DAL.Services;
using RVSCockpit.Models.Backup;
using RVSCockpit.Models.RVS15Version;
using SettingsService.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using static RVSCockpit.Models.Backup.BackupIdentifier;

namespace RVSCockpit.DAL.BackupRestore
{
    public class Restore : ProgressWorker
    {
        /// <summary>
        /// ValidateRestore yields OK, GuidMismatch or InvalidVersion.
        /// </summary>
        public enum ResultCode
        {
            OK,
            GuidMismatch,
            BackupFileNotFound,
            InvalidVersion,
            ValidationOk = OK, UserAbortion = GuidMismatch, WrongDrive = BackupFileNotFound, SchemaDifference = InvalidVersion
        };

        /// <summary>
        /// Throws only for a wrong argument type. A missing zip or a failed extraction returns a
        /// non-finished result before the version files are touched.
        /// </summary>
        public override WorkerCompletedResult Run(CancellationToken cts, object workArg)
        {
            if (!(workArg is RestoreArg))
            {
                throw new ArgumentException("workArg is not of type RestoreArg");
            }

            RestoreArg arg = (RestoreArg)workArg;
            Token = cts;
            if (!FileService.Exists(arg.BackupFilename))
            {
                return new WorkerCompletedResult(CompletedState.Failed, $"Datei nicht gefunden: {arg.BackupFilename}", "");
            }

            // zunächst vorhandene *.fmpur Dateien umbenennen, die dann später vom Entpacken überschrieben werden
            var unZipArgs = new UnZipArgs
            {
                Password = "",
                TargetDirectory = registry.RVSPath,
                ZipFilename = arg.BackupFilename,
                FilesToExtract = new List<Files4Zip>
                {
                    new Files4Zip("rvs.fmpur", false),
                    new Files4Zip("rvsAlt.fmpur", false),
                    new Files4Zip("rvsversion.csv", true)
                }
            };

            // The worker comes from the service locator and is disposed right after extraction;
            // its progress is forwarded under the step Entpacke.
            using (IUnZipWrapper iUnzip = ServiceLocator.Current.GetInstance<IUnZipWrapper>())
            {
                iUnzip.OnProgressChanged += (sender, args) =>
                {
                    RaiseProgressChanged(this, args, "Entpacke");
                };
                WorkerCompletedResult result = iUnzip.Run(cts, unZipArgs);
                if (result.State != CompletedState.Finished)
                {
                    return result;  // Fehler bei Entpacken
                }
            }

            // Keeps the update CSV in step with the version file. If the version file exists, its
            // versions are read, turned into an RvsUpdate and saved in the update file's
            // directory; if not, the update file is deleted.
            if (FileService.Exists(settings.RvsVersionFilename))
            {
                RvsVersion versions = RvsVersion.ReadFromCsv(Path.GetDirectoryName(settings.RvsVersionFilename));
                RvsUpdate rvsUpdates = new RvsUpdate(versions);
                rvsUpdates.SaveAsCsv(Path.GetDirectoryName(settings.RvsUpdateFilename));
            }
            else
            {
                FileService.Delete(settings.RvsUpdateFilename);
            }

            return new WorkerCompletedResult(CompletedState.Finished, null, "");
        }

        /// <summary>
        /// Directory.GetFiles throws when PathToBackup does not exist. Files matching rvs-*.zip
        /// that DotNetZip does not recognize as zips are skipped and left out of TotalSize.
        /// </summary>
        public static BackupItemModels GetBackupItemModelList(string PathToBackup)
        {
            string[] fileList = Directory.GetFiles(PathToBackup, "rvs-*.zip");
            BackupItemModels backupItems = new BackupItemModels()
            {
                TotalSize = 0,
            };
            DriveInfo backupDrive = new DriveInfo(PathToBackup);
            backupItems.FreeSpaceOnDrive = backupDrive.TotalFreeSpace;
            foreach (string fn in fileList)
            {
                if (ZipFile.IsZipFile(fn))
                {
                    FileInfo fileInfo = FileService.GetFileInfo(fn);
                    using (ZipFile zip = ZipFile.Read(fn))
                    {
                        // First throws when no entry name ends in rvs.fmpur, and that exception
                        // ends the whole listing.
                        ZipEntry zipEntry = zip.Entries.Where<ZipEntry>(f => f.FileName.EndsWith("rvs.fmpur")).First();
                        // Created is the zip's creation time on this drive; LastModified is the
                        // timestamp stored for rvs.fmpur inside the archive.
                        BackupItemModel itemModel = new BackupItemModel()
                        {
                            Filename = Path.GetFileName(fn),
                            FileSize = fileInfo.Length,
                            Created = fileInfo.CreationTime,
                            LastModified = zipEntry.LastModified,
                            ZipComment = zip.Comment
                        };
                        backupItems.TotalSize += itemModel.FileSize;
                        backupItems.BackupItems.Add(itemModel);
                    }
                }
            }
            return backupItems;
        }

        /// <summary>
        /// The version is checked before the GUID, so a non-V3 backup reports InvalidVersion even
        /// when it belongs to another installation.
        /// </summary>
        public static ResultCode ValidateRestore(string srcFnBackup)
        {
            BackupIdentifier BackupId = ExtractBackupIdFromZip(srcFnBackup);
            if ((BackupId.BackupVersion != "V3"))
            {
                return Restore.ResultCode.InvalidVersion;
            }
            ISettingsManager iSettingsManager = ServiceLocator.Current.GetInstance<ISettingsManager>();
            // Makes an exact, case-sensitive comparison with Guid.ToString(), which gives 32
            // lowercase hex digits in hyphenated groups.
            if (BackupId.BackupId != iSettingsManager.Reych.MyInstance.InstanceGuid.ToString())
            {
                return ResultCode.GuidMismatch; //Wenn BackupGUID und aktuelle GUID sich unterscheiden.
            }
            return Restore.ResultCode.OK;
        }

        /// <summary>
        /// Extracts only BackupId.xml into the temp folder, replacing any file of that name there,
        /// then parses the copy read back from disk.
        /// </summary>
        private static BackupIdentifier ExtractBackupIdFromZip(string fnZip)
        {
            string directoryExtract = RegistryService.GetTempPath(); // temporäres Verzeichnis
            string fnId = Path.Combine(directoryExtract, "BackupId.xml");
            using (ZipFile zip = ZipFile.Read(fnZip))
            {
                zip["BackupId.xml"].Extract(directoryExtract, ExtractExistingFileAction.OverwriteSilently);
            }
            string backupIdString = FileService.ReadAllText(fnId);
            return BackupIdentifier.Deserialize(backupIdString);
        }
    }
}
