/*
 * Main window: the menu on the left, the main content region, the status bar region at the bottom
 * and the popup region over all of them.
 */
using System.Windows;

namespace RVSCockpit.Views
{
    public partial class Shell : Window
    {
        public Shell()
        {
            InitializeComponent();
        }
    }
}
