/*
 * Code-behind for the backup and restore menu entry; it only loads its XAML layout and adds no
 * behaviour.
 */
using System.Windows.Controls;

namespace RVSCockpit.Views.RVSBackup
{
    /// <summary>
    /// Interaktionslogik für BackupRestoreMenuItemView.xaml
    /// </summary>
    public partial class BackupRestoreMenuItemView : UserControl
    {
        public BackupRestoreMenuItemView()
        {
            InitializeComponent();
        }
    }
}
