/*
 * Design-time subclass that adds nothing to the menu entry it inherits.
 */
using Infrastructure;

namespace RVSCockpit.ViewModels.RVSBackup
{
    public class BackupRestoreMenuItemDesignVM: BackupRestoreMenuItemViewmodel
    {
        public BackupRestoreMenuItemDesignVM()
        {

        }
    }
}
