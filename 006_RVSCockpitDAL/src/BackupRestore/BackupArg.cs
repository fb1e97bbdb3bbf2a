/*
 * Input for Backup.Run: the target folder and a comment that is stored as the zip comment.
 */
using RVSCockpit.DAL.Services;

namespace RVSCockpit.DAL.BackupRestore
{
    public class BackupArg : IWorkArg
    {
        public string PathToBackup { get; set; }
        public string Comment { get; set; }
    }
}
