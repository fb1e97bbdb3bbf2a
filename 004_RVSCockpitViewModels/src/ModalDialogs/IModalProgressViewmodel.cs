/*
 * A dialog view model holding a progress worker in WorkHorse, with a generic Run method that takes
 * a work argument.
 */
using RVSCockpit.DAL.Services;

namespace RVSCockpit.ViewModels.ModalDialogs
{    
    public interface IModalProgressViewmodel<TResult>: IModalDialogViewmodel<TResult>
        where TResult : IModalDialogResult
    {
        IProgressWorker WorkHorse { get; set; }
        
        void Run<TWorkArg>(TWorkArg workArg);
    }
}
