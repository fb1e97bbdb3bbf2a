/*
 * A dialog result carries a CompletedState, and a dialog view model has a title and a CloseWindow
 * callback that takes that result.
 */
using RVSCockpit.DAL.Services;
using System;

namespace RVSCockpit.ViewModels.ModalDialogs
{
    public interface IModalDialogResult
    {
        CompletedState Result { get; set; }
    }

    public interface IModalDialogViewmodel<TResult> where TResult : IModalDialogResult
    {
        Action<TResult> CloseWindow { get; set; }
        string Title { get; set; }
    }
}
