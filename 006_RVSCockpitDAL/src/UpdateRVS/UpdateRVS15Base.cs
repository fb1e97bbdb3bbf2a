/*
 * Gives update workers a rollback: each file about to be replaced is renamed with a ".temp" suffix
 * and recorded in deleteList. After a failure, CleanupFiles puts the saved copies back. The list
 * is per instance, so the rename, the step that overwrites the file and the cleanup must run on
 * the same worker, in that order.
 */
using RVSCockpit.DAL.Events;
using RVSCockpit.DAL.Services;
using RVSCockpit.Models;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CommonServiceLocator;
using Infrastructure.FileServices;
using LogServices;

namespace RVSCockpit.DAL.UpdateRVS
{
    public abstract class UpdateRVS15Base : ProgressWorker
    {
        protected void CleanupFiles()
        {
            // Names without a temp copy are skipped. Otherwise the new file is deleted and the
            // saved copy is renamed back.
            foreach (var file in deleteList)
            {
                var tmpFilename = getTmpName(file);
                if (FileService.Exists(tmpFilename))
                {
                    FileService.Delete(file);
                    FileService.Move(tmpFilename, file);
                }
            }
        }
        protected List<string> deleteList = new List<string>();

        /// <summary>
        /// Example: "rvs.db" becomes "rvs.db.temp".
        /// </summary>
        protected string getTmpName(string filename)
        {
            return filename + ".temp";
        }

        /// <summary>
        /// The name is recorded even when the file is missing; CleanupFiles then finds no temp copy
        /// and leaves it alone. An older temp copy is deleted first so the move does not collide
        /// with it.
        /// </summary>
        protected void RenameAndAddToDelete(string filename)
        {
            deleteList.Add(filename);
            if (!FileService.Exists(filename))
                return;

            string tmpFilename = getTmpName(filename);
            FileService.Delete(tmpFilename);
            FileService.Move(filename, tmpFilename);
        }


    }

}
