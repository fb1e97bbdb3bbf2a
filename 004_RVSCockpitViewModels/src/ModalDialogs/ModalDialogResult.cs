/*
 * Defines the outcome of a modal dialog as a completion state, plus a request that carries only
 * the dialog title.
 */
using RVSCockpit.DAL.Services;

namespace RVSCockpit.ViewModels.ModalDialogs
{
    public class ModalDialogResult : IModalDialogResult
    {
        public CompletedState Result { get; set; }
    }

    public class ModalDialogRequest
    {
        public string Title { get; set; }
    }
}
