/*
 * Side menu whose panel switches between two fixed widths each time the menu button is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace RVSCockpit.Views.Menu
{
    public partial class MenuView : UserControl
    {
        private enum SplitViewMenuWidth
        {
            Narrow = 48,
            Wide = 240
        }

        public MenuView()
        {
            InitializeComponent();
        }

        private void OnMenuButtonClicked(object sender, RoutedEventArgs e)
        {
            double currentWidth = SplitViewMenu.Width;

            // Both widths are truncated to int before comparing, so 48.7 counts as narrow and
            // becomes 240; any other width, such as 240 or 100, becomes 48.
            SplitViewMenu.Width = (int)currentWidth ==
                                  (int)SplitViewMenuWidth.Narrow
                ? (int)SplitViewMenuWidth.Wide
                : (int)SplitViewMenuWidth.Narrow;
        }
    }
}
