/*
 * A modal view that takes a progress worker and its work argument, both typed per call, and
 * returns a ModalProgessDialogResult.
 */
using RVSCockpit.DAL.Services;
using System;

namespace RVSCockpit.ViewModels.ModalDialogs
{    
    // alte Version für Workling
    public interface IModalProgessWorkerView: IModalDialogView
    {
        ModalProgessDialogResult ShowDialog<TWorker, TWorkArg>(TWorker worker, TWorkArg arg)
            where TWorker : IProgressWorker
            where TWorkArg : IWorkArg;       
    }   
}
