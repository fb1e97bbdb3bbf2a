/*
 * Result of Restore.GetBackupItemModelList; BackupItems starts empty, so adding items needs no
 * null check.
 */
using RVSCockpit.Models.Backup;
using System.Collections.Generic;

namespace RVSCockpit.DAL.BackupRestore
{
    public class BackupItemModels
    {
        public long TotalSize { get; set; }
        public long FreeSpaceOnDrive { get; set; }
        public List<BackupItemModel> BackupItems { get; set; } = new List<BackupItemModel>();
    }
}
