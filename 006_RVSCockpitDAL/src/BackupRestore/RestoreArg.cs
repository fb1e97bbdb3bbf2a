/*
 * Input for Restore.Run: the path of the backup zip.
 */
using RVSCockpit.DAL.Services;

namespace RVSCockpit.DAL.BackupRestore
{
    public class RestoreArg : IWorkArg
    {
        public string BackupFilename { get; set; }
    }
}
