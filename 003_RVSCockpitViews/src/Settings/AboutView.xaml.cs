/*
 * About tab: product, version and the libraries used.
 */
using System.Windows.Controls;

namespace RVSCockpit.Views.Settings
{
    public partial class AboutView : UserControl
    {
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
