/*
 * Computes a SHA-256 digest over a fixed key string followed by a file's content, as a
 * ProgressWorker. The key bytes are hashed first, then the file in 10 MB blocks, and the block
 * that reaches the file length finishes the hash. The Base64 digest is returned as the payload of
 * a Finished result. Cancellation between blocks returns Cancelled without a payload.
 */
using Infrastructure.Services;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace RVSCockpit.DAL.Services
{
    public class FileHash : ProgressWorker
    {

        public override WorkerCompletedResult Run(CancellationToken cts, object workArg)
        {
            Token = cts;

            // workArg must be a FileHashArg, otherwise ArgumentException is thrown.
            if (!(workArg is FileHashArg))
                throw new ArgumentException("workArg is not FileHasrArg");
            FileHashArg fhArg = workArg as FileHashArg;
            byte[] transferBuffer = new byte[1024 * 1024 * 10];

            string returnValue = "";
            byte[] keyBytes = Encoding.UTF8.GetBytes("<HASH-KEY-PLACEHOLDER>");
            using (var sha256 = new SHA256Managed())
            {
                // The key is hashed ahead of the content, so the digest differs from a plain
                // SHA-256 of the file.
                sha256.TransformBlock(keyBytes, 0, keyBytes.Length, transferBuffer, 0);

                using (FileStream fStr = new FileStream(fhArg.FileToHash, FileMode.Open, FileAccess.Read))
                {
                    var fileLength = fStr.Length;
                    int bytesRead = 0;
                    long totalBytesRead = 0;
                    while ((bytesRead = fStr.Read(transferBuffer, 0, transferBuffer.Length)) > 0)
                    {
                        if (cts.IsCancellationRequested)
                            return new WorkerCompletedResult(CompletedState.Cancelled);

                        totalBytesRead += bytesRead;
                        // For example, a 25 MB file is hashed as two 10 MB blocks and a final 5 MB
                        // block that completes the hash.
                        if (totalBytesRead == fileLength) //last block of file
                        {
                            sha256.TransformFinalBlock(transferBuffer, 0, bytesRead);
                        }
                        else
                        {
                            sha256.TransformBlock(transferBuffer, 0, bytesRead, transferBuffer, 0);
                        }
                        // Progress is reported after each block with the bytes hashed so far
                        // against the file length.
                        RaiseProgressChanged(this, new ProgressEventArgs(cts.IsCancellationRequested, Path.GetFileName(fhArg.FileToHash), fileLength, totalBytesRead), "Prüfe");
                    }
                    // An empty file has no block that could finish the hash.
                    if (fileLength == 0)
                        sha256.TransformFinalBlock(transferBuffer, 0, 0);

                }
                returnValue = Convert.ToBase64String(sha256.Hash);
            }
            return new WorkerCompletedResult(CompletedState.Finished, returnValue);
        }
    }
    public class FileHashArg : IWorkArg
    {
        public string FileToHash { get; set; }
    }
}
