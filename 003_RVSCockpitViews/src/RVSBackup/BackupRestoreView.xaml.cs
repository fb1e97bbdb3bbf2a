/*
 * Backup list view that stretches the last GridView column over whatever width the list has left.
 * It recalculates on load and on every size change, and ViewSortHint "03" orders it among the
 * views in its Prism region.
 */
using Prism.Regions;
using System.Windows;
using System.Windows.Controls;

namespace RVSCockpit.Views.RVSBackup
{
    [ViewSortHint("03")]
    public partial class BackupRestoreView : UserControl
    {
        public BackupRestoreView()
        {
            InitializeComponent();
        }

        private void BackupItems_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Resize(sender as ListView);
        }

        private static void Resize(ListView lv)
        {
            var gw = lv.View as GridView;
            // Room for a vertical scroll bar is reserved whether or not one is shown.
            var workingWidth = lv.ActualWidth - SystemParameters.VerticalScrollBarWidth;
            var lastColumn = gw.Columns.Count - 1;
            for (int i = 0; i < gw.Columns.Count - 1; i++)
            {
                workingWidth -= gw.Columns[i].ActualWidth;
            }
            // For example, a 600-wide list with a 17-wide scroll bar and earlier columns of 150
            // and 200 gives the last column 233.
            gw.Columns[lastColumn].Width = workingWidth;
        }

        private void BackupItems_Loaded(object sender, RoutedEventArgs e)
        {
            Resize(sender as ListView);
        }
    }
}
