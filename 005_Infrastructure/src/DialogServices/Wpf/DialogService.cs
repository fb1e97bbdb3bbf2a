/*
 * Implements the popup members of IDialogService explicitly and forwards each one to an inherited
 * ShowPopup overload.
 */
using Infrastructure.Views;
using System;

namespace Infrastructure.DialogServices.Wpf
{
    public class DialogService : DialogServiceBase, IDialogService
    {
        void IDialogService.ShowPopup(string viewname)
        {
            // The unqualified call binds to an inherited ShowPopup, not back to this explicit
            // member, since explicit interface members cannot be called by simple name.
            ShowPopup(viewname);
        }

        void IDialogService.ShowPopup(string viewname, IDialogNotification notification)
        {
            // The `as` cast yields null for any notification that is not a DialogNotification, and
            // the empty callback ignores the confirmation.
            ShowPopup<DialogNotification, DialogConfirmation>(viewname, notification as DialogNotification, rc =>
            {
            });
        }

        void IDialogService.ShowPopup<T, T2>(string viewname, T notification, Action<T2> callback)
        {
            ShowPopup(viewname, notification, callback);
        }
    }
}
