/*
 * Tab for the RVS instances of the Reych: set up, register, bind, export, delete.
 */
using System.Windows.Controls;

namespace RVSCockpit.Views.Settings
{
    public partial class ManageSatelliteView : UserControl
    {
        public ManageSatelliteView()
        {
            InitializeComponent();
        }
    }
}
