/*
 * Import dialog that binds to the view model it is given and blocks until that view model calls
 * CloseWindow, then returns the result passed there. Closing the window any other way returns a
 * default new result.
 */
using System.Windows;
using RVSCockpit.ViewModels.LaunchRVS;
using RVSCockpit.ViewModels.ModalDialogs;

namespace RVSCockpit.Views.LaunchRVS
{
    public partial class ImportDialogView : Window, IModalDialogView<ImportDialogViewmodel, ImportDialogResult>
    {
        public ImportDialogView()
        {
            InitializeComponent();
        }

        public ImportDialogResult ShowDialog(ImportDialogViewmodel viewModel)
        {
            var result = new ImportDialogResult();
            // Assigned before the window is shown and replacing any earlier callback, so the view
            // model can end this dialog and hand back its result.
            viewModel.CloseWindow = ((ImportDialogResult arg) =>
            {
                result = arg;
                this.Close();
            });
            this.DataContext = viewModel;
            base.ShowDialog();
            return result;
        }
    }
}
