/*
 * A modal view shown with a request derived from ModalDialogRequest and returning a result derived
 * from ModalDialogResult, besides the plain dialog members.
 */
using RVSCockpit.DAL.Services;

namespace RVSCockpit.ViewModels.ModalDialogs
{
    // implementiert von der generischen View, kann per RegisterInstance
    // gegen die anzuzeigende Klasse (gewünschter Worker) ausgetauscht werden
    public interface IModalProgressView<TRequest, TResult> : IModalDialogView
        where TRequest : ModalDialogRequest
        where TResult : ModalDialogResult
    {
        TResult ShowDialog(TRequest request);
    }    
}
