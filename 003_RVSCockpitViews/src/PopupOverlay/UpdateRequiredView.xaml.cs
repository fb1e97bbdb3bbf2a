/*
 * Code-behind for the update-required popup; it only loads its XAML layout and has no logic of its
 * own.
 */
using System.Windows.Controls;

namespace RVSCockpit.Views.PopupOverlay
{
    /// <summary>
    /// Interaktionslogik für UpdateRequiredView.xaml
    /// </summary>
    public partial class UpdateRequiredView : UserControl
    {
        public UpdateRequiredView()
        {
            InitializeComponent();
        }
    }
}
