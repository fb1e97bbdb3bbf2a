/*
 * Extends the modal dialog result with a finishing message and an untyped value produced by the
 * background job.
 */
using RVSCockpit.DAL.Services;

namespace RVSCockpit.ViewModels.ModalDialogs
{
    public class ModalProgessDialogResult: ModalDialogResult
    {
        public string Message { get; set; }
        public object Value { get; set; }
    }
}
