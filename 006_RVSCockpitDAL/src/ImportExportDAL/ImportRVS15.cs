/*
 * Imports a handed-over database archive and makes this installation the database owner.
 * ExtractExportIdFromZip reads the export ID file out of an archive. Run moves existing target
 * files aside to ".save" files, has an IUnZipWrapper from the service locator extract the database
 * and the optional version file into the database folder, and forwards its progress. On cancel or
 * failure the ".save" files are moved back; on success they are deleted, the owner GUID is set to
 * this instance and saved, and the password can be stored for the source instance.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Infrastructure.FileServices;
using Ionic.Zip;
using LogServices;
using RVSCockpit.DAL.Events;
using RVSCockpit.DAL.Services;
using RVSCockpit.Models.ExportImport;
using CommonServiceLocator;

namespace RVSCockpit.DAL.ImportExportDAL
{
    /// <summary>
    /// Work argument for ImportRVS15.Run; SourceInstance is the instance under which the password
    /// is stored when SavePassword is set.
    /// </summary>
    public class ImportRVS15Arg : IWorkArg
    {
        public string ImportZipFilename { get; set; } 
        [Destructurama.Attributed.NotLogged]
        public string Password { get; set; }
        public bool SavePassword { get; set; }
        public Models.ReychsDescriptor.RVSInstance SourceInstance { get; set; }
    }

    public class ImportRVS15 : ProgressWorker
    {
        /// <summary>
        /// Returns null when the password is wrong or the archive holds no ID file. The ID file is
        /// extracted into the temp path and read, then every file and folder in that temp path is
        /// deleted.
        /// </summary>
        public static ExportId ExtractExportIdFromZip(string fnZip, string password)
        {
            string tmpPath = RegistryService.GetTempPath();
            string fnExportId = Path.Combine(tmpPath, "ExportId.xml");

            using (ZipFile zip = ZipFile.Read(fnZip))
            {
                try
                {
                    // A bare name at the archive root, the way ZipWrapper stores its files.
                    if (!zip.ContainsEntry("ExportId.xml")) return null;
                    zip["ExportId.xml"].ExtractWithPassword(tmpPath, ExtractExistingFileAction.OverwriteSilently, password);
                }
                catch (BadPasswordException)
                {
                    return null;
                }
            }
            ExportId eId = ExportId.Deserialize(FileService.ReadAllText(fnExportId));
            FileService.DeleteFilesAndFoldersRecursively(tmpPath); 
            return eId;
        }

        public override WorkerCompletedResult Run(CancellationToken cts, object workArg)
        {
            ImportRVS15Arg args = (ImportRVS15Arg)workArg;
            // The database is required; the version file is optional, so archives without it still
            // import.
            List<Files4Zip> files2Import = new List<Files4Zip>()
            {
                new Files4Zip("rvs.fmpur",false),
                new Files4Zip("rvsversion.csv",true)
            };
            Token = cts;
            // The target is the database folder from the registry; files of the same name there
            // are replaced.
            UnZipArgs unZipArgs = new UnZipArgs()
            {
                FilesToExtract = files2Import,
                Password = args.Password,
                ZipFilename = args.ImportZipFilename,
                TargetDirectory = registry.RVSPath
            };

            ev.GetEvent<Events.UpdateHeaderTextEvent>().Publish(
                new UpdateHeaderTextEventArgs($"{Path.GetFileName(args.ImportZipFilename)} wird entpackt ..."));

            // Datei asichern, damit nicht weitere Arbeitspakete in den PRogress-Handler rutschen, falls ein Datei nicht vorhanden ist.
            foreach (Files4Zip z4z in files2Import)
            {
                string fn = z4z.Filename;
                string fnSource = Path.Combine(unZipArgs.TargetDirectory, fn);
                string fnBackup = fnSource + ".save";
                // Only existing files get a ".save"; the restore step relies on this to know which
                // files had an earlier version. Example: with rvs.fmpur present and rvsversion.csv
                // absent, only rvs.fmpur.save is created.
                if (FileService.Exists(fnSource))
                {
                    // Delete File.Save
                    FileService.Delete(fnBackup);
                    // Move File -> File.Save
                    FileService.Move(fnSource, fnBackup);
                }
            }

            WorkerCompletedResult unzipResult = null;
            try
            {
                // The wrapper is resolved for this run and disposed afterwards; its progress is
                // passed on relabelled "Entpacke".
                using (IUnZipWrapper u = ServiceLocator.Current.GetInstance<IUnZipWrapper>())
                {
                    u.OnProgressChanged += (object sender, ProgressEventArgs progressArgs) =>
                    {
                        RaiseProgressChanged(this, progressArgs, "Entpacke");
                        return;
                    };
                    // A cancel before this point skips extraction and leaves unzipResult null.
                    if (!cts.IsCancellationRequested)
                    {   
                        unzipResult = u.Run(cts, unZipArgs);
                    }
                }
            }
            catch (System.Exception aex)
            {
                // The failure is handled like a failed extraction, so the ".save" files are moved back.
                log.Error(aex, LogItem.Create("UnzipError"));
                unzipResult = new WorkerCompletedResult(CompletedState.Failed, null, $"{aex.Message}");
            }

            // A null result, from a cancel before unzipping, does not count as failed; the cancel
            // check handles it.
            bool unzipFailed = unzipResult != null && unzipResult.State != CompletedState.Finished;

            // falls vom Benutzer abgebrochen, Datei wieder auf den ursprünglichen Dateinamen zurücksetzen. .save löschen.
            if (Token.IsCancellationRequested || unzipFailed)
            {
                // Each backed-up file replaces whatever was extracted in its place; files without
                // a backup stay as they are.
                foreach (Files4Zip z4z in files2Import)
                {
                    string fn = z4z.Filename;
                    string fnSource = Path.Combine(unZipArgs.TargetDirectory, fn);
                    string fnBackup = fnSource + ".save";
                    if (FileService.Exists(fnBackup))
                    {
                        if (FileService.Exists(fnSource))
                        {
                            FileService.Delete(fnSource);
                        }
                        FileService.Move(fnBackup, fnSource);
                    }
                }
                // A failure without cancel returns the wrapper's own result, such as
                // InvalidPassword; anything involving cancel is reported as Cancelled.
                if (unzipFailed && !Token.IsCancellationRequested)
                {
                    return unzipResult;
                }
                return new WorkerCompletedResult(CompletedState.Cancelled, null, "Import abgebrochen.");
            }
            // nicht vom Benutzer abgebrochen, Datei.save löschen.Save
            foreach (Files4Zip z4z in files2Import)
            {
                string fn = z4z.Filename;
                string fnSource = Path.Combine(unZipArgs.TargetDirectory, fn);
                string fnBackup = fnSource + ".save";
                // Backups are removed only after the whole extraction finished.
                if (FileService.Exists(fnBackup))
                {
                    FileService.Delete(fnBackup);
                }
            }


            // Datenbankbesitz ändern
            settings.CurrentDbOwnerGuid = settings.Reych.MyInstance.InstanceGuid;
            // Reached only after a finished extraction, so a cancelled or failed import never
            // makes this instance the owner.
            settings.Save();
            FileService.Delete(settings.RvsAltFullPath);

            if (args.SavePassword)
            {
                // The password is stored under the source instance given in the arguments.
                CredentialUtilHelper.SetCredentials(args.SourceInstance, args.Password);
            }

            return new WorkerCompletedResult(CompletedState.Finished, null, "");
        }
    }
}
