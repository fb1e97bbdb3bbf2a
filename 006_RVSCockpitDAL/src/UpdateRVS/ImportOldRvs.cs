/*
 * Replaces the current database with one from an import folder, keeping the old file as a ".temp"
 * backup until the copy succeeds. Run copies "rvs.fmpur" and, if present, "rvsversion.csv" with
 * the FileCopy worker. If copying does not finish, the backup is restored. On success the backups
 * and the update and version files are deleted, and the update info is returned as the result.
 */
using System;
using System.Threading;
using CommonServiceLocator;
using Infrastructure.FileServices;
using RVSCockpit.DAL.Events;
using RVSCockpit.DAL.Services;
using RVSCockpit.Models;

namespace RVSCockpit.DAL.UpdateRVS
{ 
    public class ImportOldRVS15 : UpdateRVS15Base
    {
        public override WorkerCompletedResult Run(CancellationToken cts, object workArg)
        {
            Token = cts;
            if (!(workArg is ImportOldRVS15Arg))
                throw new ArgumentException("Invalid workArg Parameter");
            ImportOldRVS15Arg arg = (ImportOldRVS15Arg)workArg;

            // Must happen before the copy so CleanupFiles can restore the old database.
            RenameAndAddToDelete(settings.RvsDbFullPath);

            var fmpRvsFile = System.IO.Path.Combine(arg.ImportPath, "rvs.fmpur");

            ev.GetEvent<UpdateHeaderTextEvent>().Publish(new UpdateHeaderTextEventArgs("RVS Datenbanken werden importiert ..."));
            var copyList = new FileCopyList()
            {
                new FileCopyArg() { SourceFilename = fmpRvsFile, DestinationFilename = settings.RvsDbFullPath }
            };

            var versionFmpRvsFile = System.IO.Path.Combine(arg.ImportPath, "rvsversion.csv");

            // The version file is optional; without it only the database is copied.
            if (FileService.Exists(versionFmpRvsFile))
                copyList.Add(new FileCopyArg() { SourceFilename = versionFmpRvsFile, DestinationFilename = settings.RvsVersionFilename });

            using (var fileCopy = ServiceLocator.Current.GetInstance<FileCopy>())
            {
                fileCopy.OnProgressChanged += delegate (object sender, ProgressEventArgs pArgs) { RaiseProgressChanged(this, pArgs, "Kopiere"); };
                var copyResult = fileCopy.Run(cts, copyList);

                // Restores the backed-up database and passes the copy worker's result on
                // unchanged.
                if (copyResult.State != CompletedState.Finished)
                {
                    CleanupFiles();
                    return copyResult;
                }
            }




            // The copy has finished at this point, so the backups are no longer needed.
            foreach (var file in deleteList)
            {
                FileService.Delete(getTmpName(file));
            }
            FileService.Delete(settings.RvsUpdateFilename);
            // A version file left from the replaced database goes; an imported one stays.
            if (!FileService.Exists(versionFmpRvsFile))
                FileService.Delete(settings.RvsVersionFilename);

            // Liefert die Updateinfo zurück             
            var info = DbUpdateInfoServices.GetUpdateInfo();

            return (new WorkerCompletedResult(CompletedState.Finished, info, ""));
        }
    }


    public class ImportOldRVS15Arg : IWorkArg
    {
        public string ImportPath { get; set; }
    }
}
