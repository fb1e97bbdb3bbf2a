/*
 * View contracts for modal dialogs: a plain window with InitializeComponent and ShowDialog, and a
 * generic view that shows a given dialog view model and returns its typed result.
 */
using RVSCockpit.DAL.Services;

namespace RVSCockpit.ViewModels.ModalDialogs
{
    public interface IModalDialogView
    {
        void InitializeComponent();
        bool? ShowDialog();
    }

    // TViewModel = WorklerViewmodel, TResult = ModalDialogResult
    // implementiert von der generischen View
    public interface IModalDialogView<TViewModel, TResult>
        where TResult : IModalDialogResult
        where TViewModel : IModalDialogViewmodel<TResult>
    {
        TResult ShowDialog(TViewModel viewModel);
    }
}
