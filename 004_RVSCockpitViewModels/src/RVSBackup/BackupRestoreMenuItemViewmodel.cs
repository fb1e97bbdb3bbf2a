/*
 * Menu entry whose only setting is the navigation target name BackupRestoreView.
 */
using Infrastructure;

namespace RVSCockpit.ViewModels.RVSBackup
{
    public class BackupRestoreMenuItemViewmodel : MenuItemBase
    {
        public BackupRestoreMenuItemViewmodel()
        {
            NavigationTarget = "BackupRestoreView";
        }
    }
}
