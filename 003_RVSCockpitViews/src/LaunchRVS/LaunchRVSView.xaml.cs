/*
 * Start screen: starts RVS live or in test mode, hands the database over and takes it over.
 */
using System.Windows.Controls;

namespace RVSCockpit.Views
{
    public partial class LaunchRVSView : UserControl
    {
        public LaunchRVSView()
        {
            InitializeComponent();
        }
    }
}
