/*
 * Window members of a start view: initialize, show modal or modeless, and close.
 */
namespace RVSCockpit.ViewModels.ModalDialogs
{
    public interface IStartRVS15View
    {
        void InitializeComponent();
        bool? ShowDialog();
        void Show();
        void Close();
    }
}
