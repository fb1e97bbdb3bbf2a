/*
 * Extracts entries from a zip archive into a target directory as a cancellable worker and reports
 * byte progress for each entry. Run takes an UnZipArgs, extracts either the listed entries or
 * every entry, and records each extracted path in filesProcessed. The ExtractProgress handler
 * turns the shared token into a stop request for the library and forwards progress under the label
 * "Entpacke". On cancel the recorded files are deleted; on success their paths are returned as the
 * result data.
 */
using LogServices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ionic.Zip;
using Infrastructure.FileServices;

namespace RVSCockpit.DAL.Services
{
    public class UnZipWrapper : ProgressWorker, IUnZipWrapper
    {
        /// <summary>
        /// Full target paths of the entries extracted so far, in extraction order; deleted on
        /// cancel and returned on success.
        /// </summary>
        private List<string> filesProcessed = new List<string>();


        public override WorkerCompletedResult Run(CancellationToken cts, object argObj)
        {
            UnZipArgs args = (UnZipArgs)argObj;
            log.Information(LogItem.Create("{@UnZipArgs}",args));
            // Stored in Token so Zip_ExtractProgress reads the same token while the library
            // extracts.
            Token = cts;
            try
            {
                using (ZipFile zip = ZipFile.Read(args.ZipFilename))
                {
                    List<Files4Zip> filesToExtract = args.FilesToExtract;
                    zip.ExtractProgress += Zip_ExtractProgress;
                    // With UnzipAll the given list is ignored and every archive entry becomes a
                    // required file.
                    if (args.UnzipAll)
                    {
                        filesToExtract = zip.Entries
                            .ToList()
                            .Select(f => {return new Files4Zip(f.FileName, false);}).ToList();
                    }
                    foreach (Files4Zip z4z in filesToExtract)
                    {
                        string fn = z4z.Filename;
                        // A missing required entry ends the run as Failed through the general
                        // catch; a missing optional entry is skipped. Example: an optional "a.csv"
                        // absent from the archive leaves the others extracted and the run
                        // finishes.
                        if (!z4z.IsOptional && !zip.ContainsEntry(fn))
                        {
                            throw new ArgumentException($"{fn} ist nicht {args.ZipFilename} enthalten.");
                        }

                        // Checked before each entry but after the required-entry check, so a
                        // missing required entry still fails when cancel was asked.
                        if (Token.IsCancellationRequested)
                        {
                            break;
                        }
                        if (zip.ContainsEntry(fn))
                        {
                            // Existing files in the target directory are overwritten without
                            // asking; the password opens encrypted entries.
                            zip[fn].ExtractWithPassword(args.TargetDirectory, ExtractExistingFileAction.OverwriteSilently, args.Password);
                            filesProcessed.Add(Path.Combine(args.TargetDirectory, fn));
                        }
                    }
                }
            }
            catch (BadPasswordException)
            {
                // A wrong password maps to InvalidPassword rather than Failed.
                return new WorkerCompletedResult(CompletedState.InvalidPassword, null, "Passwort falsch.");
            }
            catch (Exception ex)
            {
                log.Error(ex, LogItem.Create("Unzip"));
                return new WorkerCompletedResult(CompletedState.Failed, null, "Entpacken fehlgeschlagen. Weitere Info im Log");
            }
            // Every path recorded so far is deleted before the run reports Cancelled.
            if (Token.IsCancellationRequested)
            {
                foreach (string f in filesProcessed)
                {
                    File.Delete(f);
                }
                return new WorkerCompletedResult(CompletedState.Cancelled, null, "");
            }
            return new WorkerCompletedResult(CompletedState.Finished, filesProcessed, "");
        }

        private void Zip_ExtractProgress(object sender, ExtractProgressEventArgs e)
        {
            // Setting e.Cancel asks the library to stop extracting once the token is cancelled.
            e.Cancel = Token.IsCancellationRequested;
            if (e.Cancel)
            {
                return;
            }

            if (e.EventType == ZipProgressEventType.Extracting_EntryBytesWritten)
            {
                // Only entries with a positive total size produce a progress report.
                if (e.TotalBytesToTransfer > 0)
                {
                    RaiseProgressChanged(this,
                        new ProgressEventArgs(Token.IsCancellationRequested,
                            Path.GetFileName(e.CurrentEntry.FileName),
                            e.TotalBytesToTransfer, e.BytesTransferred), "Entpacke");
                }
            }
        }
    }
}
