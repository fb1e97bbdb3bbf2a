/*
 * Modal progress window that runs a worker through its view model and blocks until the view model
 * closes it, then returns the result the view model passed back. The view model is taken from the
 * service locator in the constructor, so ShowDialog relies on a provider having been set. The
 * worker is attached before the run and detached once the dialog returns.
 */
using System.Windows;
using System.Windows.Documents;
using CommonServiceLocator;
using RVSCockpit.DAL.Services;
using RVSCockpit.ViewModels.ModalDialogs;

namespace RVSCockpit.Views.ModalDialogs
{
    public partial class ModalProgessView : Window, IModalProgessWorkerView
    {
        public ModalProgessView()
        {
            InitializeComponent();
            SizeToContent = SizeToContent.WidthAndHeight;
            if (ServiceLocator.IsLocationProviderSet)
            {
                var viewmodel = ServiceLocator.Current.GetInstance<ModalProgressViewmodel>();
                this.DataContext = viewmodel;
            }
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        public ModalProgessDialogResult ShowDialog<TWorker, TWorkArg>(TWorker worker, TWorkArg arg)
            where TWorker : IProgressWorker
            where TWorkArg: IWorkArg
        {
            ModalProgessDialogResult rc = new ModalProgessDialogResult();
            // This cast expects the located ModalProgressViewmodel to implement the generic view
            // model interface.
            var viewmodel = (IModalProgressViewmodel<ModalProgessDialogResult>)this.DataContext;
            viewmodel.WorkHorse = worker;
            viewmodel.CloseWindow = ((ModalProgessDialogResult args) =>
            {
                rc = args;
                this.Close();
            });
            // Run is started before ShowDialog blocks; the view model ends the dialog only through
            // CloseWindow, which stores its result in rc.
            viewmodel.Run(arg);
            base.ShowDialog();

            viewmodel.WorkHorse = null;

            // If the window is closed without CloseWindow being called, the default new result is
            // returned.
            return rc;
        }
    }
}
