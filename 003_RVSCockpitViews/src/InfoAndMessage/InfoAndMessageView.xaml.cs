/*
 * Status bar: the latest message and the progress of a running task.
 */
using System.Windows.Controls;

namespace RVSCockpit.Views.InfoAndMessage
{
    public partial class InfoAndMessageView : UserControl
    {
        public InfoAndMessageView()
        {
            InitializeComponent();
        }
    }
}
