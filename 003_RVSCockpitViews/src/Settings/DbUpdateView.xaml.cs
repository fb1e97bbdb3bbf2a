/*
 * Database update tab: download, install, and update from a local file, an AVS zip or an old RVS.
 */
using System.Windows.Controls;

namespace RVSCockpit.Views
{
    public partial class DbUpdateView : UserControl
    {
        public DbUpdateView()
        {
            InitializeComponent();
        }
    }
}
