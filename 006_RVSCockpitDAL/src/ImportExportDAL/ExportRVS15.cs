/*
 * Exports the local database into a handover archive and passes database ownership to the
 * destination installation. ValidateExportability checks preconditions and returns a result only
 * when something blocks the export. Run checks free space on the target drive, writes an export ID
 * file with source and destination into the temp path, and packs it with the database and the
 * optional version file through ZipWrapper, relabelling its progress "Packe". Only after a
 * finished archive are the last-export time, owner GUID and export time saved and the password
 * optionally stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Infrastructure.FileServices;
using Infrastructure.Services;
using LogServices;
using RVSCockpit.DAL.Events;
using RVSCockpit.DAL.Services;
using RVSCockpit.Models.ExportImport;
using RVSCockpit.Models.ReychsDescriptor;
using SettingsService.Interfaces;

using Infrastructure.Events;
using CommonServiceLocator;

namespace RVSCockpit.DAL.ImportExportDAL
{
    public class ExportRVS15 : ProgressWorker
    {
        public override WorkerCompletedResult Run(CancellationToken cts, object argObj)
        {
            ExportRVS15Args args = (ExportRVS15Args)argObj;
            // Ausreichend Freespace vorhanden?
            string path = Path.GetDirectoryName(args.DestinationFileName);
            // Free space is read for the drive of the destination directory.
            DriveInfo dInfo = new DriveInfo(path);
            long fs = dInfo.TotalFreeSpace;
            log.Information(LogItem.Create("Freespace:" + FileSizeConverter.Format(fs)));

            // At least 200 MB must be free. Example: 150 MB free fails with an error message
            // carried in the result data; 250 MB goes on.
            if (fs < FileSizeConverter.MB(200))
            {
                ExportRVS15CompletedResult er = new ExportRVS15CompletedResult(new SetMessageEventArgs(InfoTypes.Error, "Nicht genug Platz für den Export auf " + path));
                return new WorkerCompletedResult(CompletedState.Failed, er, "");
            }

            ev.GetEvent<UpdateHeaderTextEvent>().Publish(
                new UpdateHeaderTextEventArgs($"{Path.GetFileName(args.DestinationFileName)} wird erzeugt ..."));

            string tempPath = RegistryService.GetTempPath();

            // Erstelle die Instanz bevor wir den neuen Eigentümer auf die Datenbank setzen.   
            RVSInstance fromInstance = settings.Reych.MyInstance;
            RVSInstance destInstance = args.DestinationInstance;
            // Records reych number and name with source and destination instance; the import reads
            // it back through ExtractExportIdFromZip.
            ExportId eId = ExportId.Create(settings.Reych.Reychsnummer, settings.Reych.Reychsname, fromInstance, destInstance);
            string exportIdXmlFile = eId.ToXmlString();
            // Fixed name ExportId.xml, the entry name the import looks up in the archive.
            string fn = Path.Combine(tempPath, "ExportId.xml");
            FileService.WriteAllText(fn, exportIdXmlFile);
            log.Information(LogItem.Create("{@ExportId}", eId));

            // Erstelle das Zip-File
            string rvsFileName = settings.RvsDbFullPath;
            List<Files4Zip> files2Zip = Files4Zip.Create(new string[] { fn, rvsFileName });
            // The version file is optional, so a missing one does not stop the export.
            files2Zip.Add(new Files4Zip(settings.RvsVersionFilename, true));

            ZipArgs za = new ZipArgs()
            {
                Comment = args.Comment,
                Password = args.Password,
                ZipFilename = args.DestinationFileName,
                FilesToZip = files2Zip
            };

            // Any state other than Finished returns at once with its message replaced, before any
            // setting changes, so a cancelled or failed export keeps ownership here.
            using (ZipWrapper zw = new ZipWrapper())
            {
                zw.OnProgressChanged += Zip_OnProgressChanged;
                WorkerCompletedResult wr = zw.Run(cts,za);
                if (wr.State != CompletedState.Finished)
                {
                    wr.FinishMessage = "Weitergabe abgebrochen.";
                    log.Information(LogItem.Create("{@WorkerCompletedResult}", wr));
                    return wr;
                }
            }

            // Aufruf Reych.RVSInstances.LastExportToTimestamp ändern
            RVSInstance lastInstance = settings.Reych.RVSInstances.FirstOrDefault(p => p.InstanceGuid == args.DestinationInstance.InstanceGuid);
            // Only a destination already listed in RVSInstances gets its last-export time updated.
            if (lastInstance != null)
            {
                lastInstance.LastExportToTimestamp = DateTime.Now;
            }

            // Datenbankbesitz ändern, JSON-File speichern
            settings.CurrentDbOwnerGuid = args.DestinationInstance.InstanceGuid;
            settings.ExportTimestamp = DateTime.Now;
            // Persists the new owner and the export time.
            settings.Save();
            if (args.SavePassword)
            {
                // Any stored credential for the destination is removed before the new password is
                // stored; the store's return code is only logged.
                if (CredentialUtilHelper.HasCredentialsSaved(args.DestinationInstance))
                {
                    CredentialUtilHelper.RemoveCredentials(args.DestinationInstance);
                }
                bool rc = CredentialUtilHelper.SetCredentials(args.DestinationInstance, args.Password);
                log.Information(LogItem.Create($"Credentials saved. rc={rc}"));
            }

            return new WorkerCompletedResult(CompletedState.Finished, null, $"Weitergabedatei in {args.DestinationFileName} gespeichert.");
        }

        /// <summary>
        /// Returns null when the export can go ahead; otherwise the error of the first failing
        /// check, in this order: own instance initialized, rvs17.exe not running, database file
        /// present.
        /// </summary>
        public ExportRVS15CompletedResult ValidateExportability()
        {
            ISettingsManager _settings = ServiceLocator.Current.GetInstance<ISettingsManager>();
            if (_settings.Reych.MyInstance == null)
            {
                return new ExportRVS15CompletedResult(new SetMessageEventArgs(InfoTypes.Error, "Reych nicht initialisiert."));
            }
            // Falls RVS offen ist, LOCK-Problem
            if (FileService.IsProcessOpen("rvs17.exe"))
            {
                return new ExportRVS15CompletedResult(new SetMessageEventArgs(InfoTypes.Error, "Bitte zuerst die RVS schliessen"));
            }
            // aktuelle DB vorhanden?
            if (!FileService.Exists(_settings.RvsDbFullPath))
            {
                return new ExportRVS15CompletedResult(new SetMessageEventArgs(InfoTypes.Error, "RVS Datenbank rvs.fmpur nicht gefunden."));
            }
            return null;
        }

        private void Zip_OnProgressChanged(object sender, ProgressEventArgs args)
        {
            RaiseProgressChanged(this,args, "Packe");
        }
    }

    /// <summary>
    /// Wraps a message for the user; used for precondition errors and for the free-space failure.
    /// </summary>
    public class ExportRVS15CompletedResult
    {
        public ExportRVS15CompletedResult(SetMessageEventArgs message)
        {
            this.Message = message;
        }
        public SetMessageEventArgs Message { get; set; }
    }

    /// <summary>
    /// Work argument for ExportRVS15.Run; DestinationInstance becomes the new owner and the key for
    /// the stored password.
    /// </summary>
    public class ExportRVS15Args : IWorkArg
    {
        [Destructurama.Attributed.NotLogged]
        public string Password { get; set; }
        public bool SavePassword { get; set; }
        public string DestinationFileName { get; set; }
        public string Comment { get; set; }
        public Models.ReychsDescriptor.RVSInstance DestinationInstance { get; set; }
    }

}
