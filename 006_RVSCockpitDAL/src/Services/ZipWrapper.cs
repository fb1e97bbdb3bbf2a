/*
 * Builds a zip archive from a list of files as a cancellable worker and reports byte progress
 * under the label "Packe". Before writing, an existing archive of the same name is moved aside to
 * a ".save" file; a cancelled run deletes the partial archive, and a failed or cancelled run moves
 * the ".save" file back. A non-empty password switches on WinZip AES-256 encryption. The
 * SaveProgress handler reads the shared Token both to stop the library and to forward progress.
 */
using System;
using System.IO;
using System.Threading;
using LogServices;
using Infrastructure.FileServices;
using Infrastructure.Services;
using Ionic.Zip;

namespace RVSCockpit.DAL.Services
{
    public class ZipWrapper : ProgressWorker 
    {
        /// <summary>
        /// Empty handlers give OnProgressChanged and OnCompleted a subscriber from construction on,
        /// even when the caller attaches nothing.
        /// </summary>
        public ZipWrapper()
        {
            OnProgressChanged += (object e, ProgressEventArgs f) =>
            {
                return;
            };

            OnCompleted += (object e, WorkerCompletedResult f) => 
            {
                return;
            };
        }

        public override WorkerCompletedResult Run(CancellationToken cts, object zipArgObj)
        {
            ZipArgs args = (ZipArgs)zipArgObj;
            Token = cts;
            // Stays empty when there was no earlier archive to move aside.
            string tempFn = "";
            // Gegebenenfalls .zip.save anlegen
            if (FileService.Exists(args.ZipFilename))
            {
                tempFn = args.ZipFilename + ".save";
                // An older ".save" is deleted first so the move does not collide with it. Example:
                // for out.zip, a previous out.zip.save is removed and out.zip becomes
                // out.zip.save.
                FileService.Delete(tempFn);
                FileService.Move(args.ZipFilename, tempFn);
            }

            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    zip.SaveProgress += Zipfile_SaveProgress;

                    // One megabyte, cast to int for the library property.
                    zip.BufferSize = (int)FileSizeConverter.MB(1);
                    // A null or empty password leaves the archive unencrypted.
                    if (!string.IsNullOrEmpty(args.Password))
                    {
                        zip.Password = args.Password;
                        zip.Encryption = EncryptionAlgorithm.WinZipAes256;  // WinZip erforderlich
                    }

                    zip.Name = args.ZipFilename;
                    // Temporary files of the save go to the temp path from RegistryService.
                    zip.TempFileFolder = RegistryService.GetTempPath();
                    zip.Comment = args.Comment;
                    foreach (Files4Zip z4z in args.FilesToZip)
                    {
                        bool exists = FileService.Exists(z4z.Filename);
                        // Required files are added whether or not they exist; optional files only
                        // when they exist. Example: a missing optional version file is left out
                        // and the archive holds the rest.
                        if (!z4z.IsOptional || (z4z.IsOptional & exists))
                        {
                            // The empty directory path puts each file at the archive root under
                            // its bare name, whatever its source folder.
                            zip.AddFile(z4z.Filename, "");
                        }
                    }

                    // Blocks until the archive is written or the progress handler sets Cancel.
                    zip.Save();
                }
            }
            catch (AggregateException aex)
            {
                // Each inner exception is logged on its own; the result carries only the outer
                // message.
                log.Information(LogItem.Create("Zip failed"));
                foreach(Exception ex in aex.InnerExceptions)
                {
                    log.Error(ex, LogItem.Create(""));
                }
                MoveSaveBack(args.ZipFilename, tempFn);
                return new WorkerCompletedResult(CompletedState.Failed, null, aex.Message);
            }
            catch (Exception ex)
            {
                log.Error(ex, LogItem.Create(""));
                MoveSaveBack(args.ZipFilename, tempFn);
                return new WorkerCompletedResult(CompletedState.Failed, null, ex.Message);
            }

            // A cancel that raised no exception ends here: the partial archive is removed and the
            // ".save" file, if one was made, takes its name again.
            if (cts.IsCancellationRequested)
            {
                log.Information(LogItem.Create("Zip cancelled"));
                if (FileService.Exists(args.ZipFilename))
                {
                    FileService.Delete(args.ZipFilename);
                }
                MoveSaveBack(args.ZipFilename, tempFn);
                return new WorkerCompletedResult(CompletedState.Cancelled, null, "");
            }

            return new WorkerCompletedResult(CompletedState.Finished, null, "");
        }

        /// <summary>
        /// After a failed or cancelled save the ".save" file, if one was made, takes the
        /// archive's name again.
        /// </summary>
        private static void MoveSaveBack(string zipFilename, string tempFn)
        {
            if (FileService.Exists(tempFn))
            {
                FileService.Move(tempFn, zipFilename);
            }
        }

        private void Zipfile_SaveProgress(object sender, SaveProgressEventArgs e)
        {
            // Setting e.Cancel asks the library to stop saving once the token is cancelled.
            e.Cancel = Token.IsCancellationRequested;
            if (e.Cancel)
            {
                return;
            }

            switch(e.EventType)
            {
                case ZipProgressEventType.Saving_Started:
                    log.Information(LogItem.Create("{@SaveProgressEventArgs}", e));
                    break;
                // Number of bytes saved
                case ZipProgressEventType.Saving_EntryBytesRead:
                    // Only entries with a positive total size produce a progress report.
                    if (e.TotalBytesToTransfer > 0)
                    {
                        RaiseProgressChanged(this,
                            new ProgressEventArgs(Token.IsCancellationRequested,
                                Path.GetFileName(e.CurrentEntry.FileName),
                                e.TotalBytesToTransfer, e.BytesTransferred), "Packe");
                    }
                    break;
                default:
                    // Do nothing on other events
                    break;  
            }
            return;
        }
    }
}
