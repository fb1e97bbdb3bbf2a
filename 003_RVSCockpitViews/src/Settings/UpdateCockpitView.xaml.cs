/*
 * Cockpit update tab: download and install a new version of the cockpit.
 */
using System.Windows.Controls;

namespace RVSCockpit.Views
{
    public partial class UpdateCockpitView : UserControl
    {
        public UpdateCockpitView()
        {
            InitializeComponent();
        }
    }
}
