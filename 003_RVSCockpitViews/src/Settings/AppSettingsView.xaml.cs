/*
 * Application settings tab.
 */
using System.Windows.Controls;

namespace RVSCockpit.Views
{
    public partial class AppSettingsView : UserControl
    {
        /// <summary>
        /// Builds the tab; its content and bindings come from the XAML.
        /// </summary>
        public AppSettingsView()
        {
            // Creates the controls declared in this view's XAML.
            InitializeComponent();
        }
    }
}
