/*
 * One backup zip in the backup folder, as listed on the backup screen.
 */
using System;

namespace RVSCockpit.Models.Backup
{
    public class BackupItemModel
    {
        public string Filename { get; set; }
        public long FileSize { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastModified { get; set; }
        public string ZipComment { get; set; }
    }
}
