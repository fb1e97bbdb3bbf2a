/*
 * Code-behind for the message popup; it only loads its XAML layout and has no logic of its own.
 */
using System.Windows.Controls;

namespace RVSCockpit.Views.PopupOverlay
{
    /// <summary>
    /// Interaktionslogik für MessagePopupView.xaml
    /// </summary>
    public partial class MessagePopupView : UserControl
    {
        public MessagePopupView()
        {
            InitializeComponent();
        }
    }
}
