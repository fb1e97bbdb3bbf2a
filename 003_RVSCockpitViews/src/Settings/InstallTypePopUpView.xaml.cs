/*
 * Popup of the first start: installation type, Reych number and name, and the name of this system.
 */
using System.Windows.Controls;

namespace RVSCockpit.Views.Settings
{
    public partial class InstallTypePopUpView : UserControl
    {
        public InstallTypePopUpView()
        {
            InitializeComponent();
        }
    }
}
