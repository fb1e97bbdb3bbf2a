/*
 * Unpacks a password-protected update archive into a target folder, as one step of a
 * progress-reporting worker. Run empties and recreates the target folder, then hands the whole
 * archive to the IUnZipWrapper from the service locator. The unzipper's progress is forwarded with
 * the label "Entpacke". If unpacking does not finish, the folder is emptied again and the
 * unzipper's result is returned unchanged.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.IO;
using System.Threading;
using CommonServiceLocator;
using Destructurama.Attributed;
using Infrastructure.FileServices;
using LogServices;
using RVSCockpit.DAL.Events;
using RVSCockpit.DAL.Services;
using RVSCockpit.Models;

namespace RVSCockpit.DAL.UpdateRVS
{


    public class ImportFromAvs : ProgressWorker
    {
        public override WorkerCompletedResult Run(CancellationToken cts, object workArg)
        {
            Token = cts;
            // Any other argument type throws before any file is touched.
            if (!(workArg is ImportFromAvsArgs))
                throw new System.ArgumentException($"workArg is not {nameof(ImportFromAvsArgs)}");
            ImportFromAvsArgs arg = (ImportFromAvsArgs)workArg;


            ev.GetEvent<UpdateHeaderTextEvent>().Publish(new UpdateHeaderTextEventArgs(Path.GetFileName(arg.AvsFilename) + " wird entpackt ..."));


            log.Information(LogItem.Create($"{{@{nameof(ImportFromAvsArgs)}}}", arg));
            var targetPath = arg.AvsTargetPath;
            // Clears leftovers from an earlier run so the folder holds only this archive's
            // contents.
            FileService.DeleteFilesAndFoldersRecursively(targetPath);
            FileService.CreateDirectoryIfNotExists(targetPath);

            // FilesToExtract stays empty because UnzipAll asks for every entry.
            var unZipArgs = new UnZipArgs()
            {
                Password = arg.Password,
                TargetDirectory = arg.AvsTargetPath,
                ZipFilename = arg.AvsFilename,
                FilesToExtract = new List<Files4Zip>(),
                UnzipAll = true,
            };
            log.Information(LogItem.Create($"{{@{nameof(UnZipArgs)}}}", unZipArgs));

            using (var unZipper = ServiceLocator.Current.GetInstance<IUnZipWrapper>())
            {
                unZipper.OnProgressChanged += delegate (object sender, ProgressEventArgs pArgs) { RaiseProgressChanged(this, pArgs, "Entpacke"); };
                var unzipResult = unZipper.Run(cts, unZipArgs);
                log.Information(LogItem.Create($"{{@{nameof(WorkerCompletedResult)}}}", unzipResult));

                // Covers any state other than Finished, whether the unzipper was cancelled or
                // failed.
                if (unzipResult.State != CompletedState.Finished)
                {
                    FileService.DeleteFilesAndFoldersRecursively(targetPath);
                    return unzipResult;
                }
            }

            return (new WorkerCompletedResult(CompletedState.Finished, null, ""));
        }
    }

    public class ImportFromAvsArgs : IWorkArg
    {
        /// <summary>
        /// Destructurama.Attributed leaves this property out when the argument object is logged
        /// with {@...} destructuring.
        /// </summary>
        [NotLogged]
        public string Password { get; set; }
        public string AvsTargetPath { get; set; }
        public string AvsFilename { get; set; }
    }

}
