/*
 * Copies a list of files block by block as a ProgressWorker, raising a progress event after each
 * written block and checking the token for cancellation. For each entry whose source is not kept,
 * it records a cleanup entry; when DeleteIfExists is set, it first moves an existing destination
 * aside as "<dest>.temp". A cancel stops the list; a cancelled run, or one that an IO error
 * stopped, deletes those destinations and the unfinished copy and moves the parked files back. A
 * finished run deletes the parked files and copies the source creation and write times onto the
 * destinations. FileCopyArg describes one copy, and FileCopyList collects them as the work
 * argument.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace RVSCockpit.DAL.Services
{
    using Infrastructure.FileServices;
    using Infrastructure.Services;
    using LogServices;
    using System.IO;

    public class FileCopy : ProgressWorker
    {
        FileCopyList filesToCopy = new FileCopyList();

        public FileCopy(FileCopyList list)
        {
            filesToCopy = list;
        }

        public FileCopy()
        {
        }

        /// <summary>
        /// workArg must be a FileCopyList, otherwise the cast throws InvalidCastException. The
        /// token is stored in Token so the loop and the final check read the same cancellation
        /// state.
        /// </summary>
        public override WorkerCompletedResult Run(CancellationToken cts, object workArg)
        {
            Token = cts;
            FileCopyList files = (FileCopyList)workArg;
            // One 1 MB buffer is allocated per run and reused for every file.
            const int BlockSize = 1024 * 1024; //1 MB
            byte[] transferBuffer = new byte[BlockSize];
            var cleanups = new List<FileCopyCleanup>();

            // The destination being written, and one an error kept from being written, for the
            // cleanup of a run that stops early.
            string written = null, refused = null;
            Exception error = null;
            try
            {
                foreach (var copyArg in files)
                {
                    var srcFilename = copyArg.SourceFilename;
                    var destFilename = copyArg.DestinationFilename;

                    bool exists = false;
                    // Only entries whose source is not kept get a cleanup record, so only their
                    // destinations are restored on cancel or stamped with source times on success.
                    if (!copyArg.KeepSourceFile)
                    {
                        var cleanup = new FileCopyCleanup
                        {
                            DeleteIfExists = copyArg.DeleteIfExists,
                            DestFilename = destFilename,
                            SourceFilename = srcFilename
                        };
                        if (copyArg.DeleteIfExists && FileService.Exists(destFilename))
                        {
                            // An existing destination is moved aside rather than deleted, so a
                            // cancelled run can put it back. A stale ".temp" file from an earlier run
                            // is deleted first.
                            var tmpDest = destFilename + ".temp";
                            FileService.Delete(tmpDest);
                            exists = true;
                            cleanup.TmpFilename = tmpDest;
                            FileService.Move(destFilename, tmpDest);
                        }
                        cleanups.Add(cleanup);
                    }

                    refused = destFilename;
                    using (FileStream Input = new FileStream(srcFilename, FileMode.Open, FileAccess.Read))
                    {
                        var fileLength = Input.Length;
                        // Files over 1 MB are read in full 1 MB blocks, smaller ones in 100 KB blocks,
                        // e.g. a 250 KB file is read as 100 + 100 + 50 KB.
                        var tBuffer = (fileLength > BlockSize ? BlockSize : 1024 * 100);

                        log.Information(LogItem.Create($"Processing Source={srcFilename}, Dest={destFilename}, Size={FileSizeConverter.Format(fileLength)}, " +
                            $"Destination file exists={exists}, Delete={copyArg.DeleteIfExists}"));
                        // CreateNew throws IOException when the destination still exists, which
                        // happens if it was present and either DeleteIfExists is false or
                        // KeepSourceFile is true.
                        using (var output = new FileStream(destFilename, FileMode.CreateNew, FileAccess.Write))
                        {
                            refused = null;
                            written = destFilename;
                            int bytesRead = 0;
                            long totalBytesRead = 0;
                            while ((bytesRead = Input.Read(transferBuffer, 0, tBuffer)) > 0)
                            {
                                totalBytesRead += bytesRead;
                                // On cancellation the block just read is not written, and copying of
                                // this file stops.
                                if (Token.IsCancellationRequested)
                                    break;
                                output.Write(transferBuffer, 0, bytesRead);

                                ProgressEventArgs e = new ProgressEventArgs
                                {
                                    Cancel = false,
                                    BytesProcessed = totalBytesRead,
                                    TotalBytesToProcess = fileLength,
                                    Filename = Path.GetFileName(srcFilename)
                                };
                                RaiseProgressChanged(this, e, "Kopiere");
                            }

                            output.Close();
                        }
                        Input.Close();
                    }
                    // A cancel stops the list here, before the next file is touched.
                    if (Token.IsCancellationRequested)
                        break;
                    written = null;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, LogItem.Create("Kopieren fehlgeschlagen"));
                error = ex;
            }

            // A cancelled or failed run removes the destinations, the unfinished one too, and
            // restores the files that were moved aside, leaving the earlier state in place.
            if (Token.IsCancellationRequested || error != null)
            {
                FileService.Delete(written);
                foreach (var cleanup in cleanups)
                {
                    if (cleanup.DestFilename != refused)
                        FileService.Delete(cleanup.DestFilename);
                    if (!string.IsNullOrEmpty(cleanup.TmpFilename))
                        FileService.Move(cleanup.TmpFilename, cleanup.DestFilename);
                }
                return error == null ? new WorkerCompletedResult(CompletedState.Cancelled) : new WorkerCompletedResult(CompletedState.Failed, null, error.Message);
            }

            // On success the parked originals are dropped and the source timestamps carried over,
            // so each copy keeps its source's creation and write times.
            foreach (var cleanup in cleanups)
            {
                if(!string.IsNullOrEmpty(cleanup.TmpFilename))
                    FileService.Delete(cleanup.TmpFilename);
                var fi = FileService.GetFileInfo(cleanup.SourceFilename);
                FileService.SetCreationTime(cleanup.DestFilename, fi.CreationTime);
                FileService.SetLastWriteTime(cleanup.DestFilename, fi.LastWriteTime);
            }
            return new WorkerCompletedResult(CompletedState.Finished);
        }
    }

    /// <summary>
    /// Holds what the end of Run needs per entry: TmpFilename is set only when an existing
    /// destination was moved aside.
    /// </summary>
    internal class FileCopyCleanup
    {
        public bool DeleteIfExists { get; set; }
        public string SourceFilename { get; set; }
        public string DestFilename { get; set; }
        public string TmpFilename { get; set; }
    }
    public class FileCopyArg
    {
        /// <summary>
        /// DeleteIfExists defaults to true for both constructors.
        /// </summary>
        public FileCopyArg()
        {
            DeleteIfExists = true;
        }

        public FileCopyArg(string SrcFile, string DestFile, bool delIfExists = true, bool keepFile = false) : this()
        {
            SourceFilename = SrcFile;
            DestinationFilename = DestFile;
            DeleteIfExists = delIfExists;
            KeepSourceFile = keepFile;
        }

        public string SourceFilename { get; set; }
        public string DestinationFilename { get; set; }
        public bool DeleteIfExists { get; set; }
        public bool KeepSourceFile { get; set; }
    }
    public class FileCopyList : List<FileCopyArg>, IWorkArg
    {
        /// <summary>
        /// Hides List.Add, so this check applies only when called through a FileCopyList reference.
        /// FileCopyArg uses reference equality, so the same instance twice throws
        /// ArgumentException, while two separate args with equal paths are both accepted.
        /// </summary>
        public new void Add(FileCopyArg arg)
        {
            if (Contains(arg))
                throw new ArgumentException("Element already in list");
            base.Add(arg);
            if (CommonServiceLocator.ServiceLocator.IsLocationProviderSet)
            {
                CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogService>()?.Information(LogItem.Create("Added {@FileCopyArg}", arg));
            }
        }
    }
}
