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
            resize(sender as ListView);
        }

        private static void resize(ListView sender)
        {
            ListView lv = sender as ListView;
            var gw = lv.View as GridView;
            // Room for a vertical scroll bar is reserved whether or not one is shown.
            var workingWidth = lv.ActualWidth - SystemParameters.VerticalScrollBarWidth;
            var col1 = gw.Columns.Count - 1;
            for (int i = 0; i < gw.Columns.Count - 1; i++)
            {
                workingWidth -= gw.Columns[i].ActualWidth;
            }
            // For example, a 600-wide list with a 17-wide scroll bar and earlier columns of 150
            // and 200 gives the last column 233.
            gw.Columns[col1].Width = workingWidth;
        }

        private void BackupItems_Loaded(object sender, RoutedEventArgs e)
        {
            resize(sender as ListView);
        }
    }
}
