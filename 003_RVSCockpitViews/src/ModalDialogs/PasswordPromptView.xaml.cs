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
        PasswordPromptViewmodel viewModel;
        public PasswordPromptView()
        {
            InitializeComponent();
            if (ServiceLocator.IsLocationProviderSet)
            {
                viewModel = ServiceLocator.Current.GetInstance<PasswordPromptViewmodel>();
                this.DataContext = viewModel;
            }
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            SizeToContent = SizeToContent.WidthAndHeight;
        }

        public PasswordPromptConfirmation ShowDialog(PasswordPromptNotification request)
        {
            // Activate runs before CloseWindow is assigned and before the window is shown.
            viewModel.Activate(request);
            PasswordPromptConfirmation confirm = new PasswordPromptConfirmation();
            viewModel.CloseWindow = (arg => 
            {
                confirm = arg;
                this.Close();
            });
            base.ShowDialog();
            return confirm;
        }
    }
}
