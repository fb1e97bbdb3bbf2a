/*
 * Password prompt window whose view model is taken from the service locator. ShowDialog passes the
 * notification to the view model and blocks until the view model calls CloseWindow with a
 * confirmation, then returns it. Closing the window any other way returns a newly created default
 * confirmation.
 */
using System.Windows;
using CommonServiceLocator;
using RVSCockpit.ViewModels.ModalDialogs;

namespace RVSCockpit.Views.ModalDialogs
{
    public partial class PasswordPromptView : Window, IModalProgressView<PasswordPromptNotification, PasswordPromptConfirmation>
    {
        PasswordPromptViewmodel VM;
        public PasswordPromptView()
        {
            InitializeComponent();
            if (ServiceLocator.IsLocationProviderSet)
            {
                VM = ServiceLocator.Current.GetInstance<PasswordPromptViewmodel>();
                this.DataContext = VM;
            }
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            SizeToContent = SizeToContent.WidthAndHeight;
        }

        public PasswordPromptConfirmation ShowDialog(PasswordPromptNotification worker)
        {
            // Activate runs before CloseWindow is assigned and before the window is shown.
            VM.Activate(worker);
            PasswordPromptConfirmation confirm = new PasswordPromptConfirmation();
            VM.CloseWindow = (arg => 
            {
                confirm = arg;
                this.Close();
            });
            base.ShowDialog();
            return confirm;
        }
    }
}
