/*
 * Menu entry that opens the start screen.
 */
using System.Windows.Controls;

namespace RVSCockpit.Views.LaunchRVS
{
    public partial class LaunchRVSMenuItemView : UserControl
    {
        public LaunchRVSMenuItemView()
        {
            InitializeComponent();
        }
    }
}
