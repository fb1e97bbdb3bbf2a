/*
 * Implements the popup members of IDialogService explicitly, so they are reachable only through
 * the interface, and forwards each one to the inherited ShowDialog.
 */
using Infrastructure.Views;

using System;

namespace Infrastructure.DialogServices.Forms
{
    public class DialogServiceForms : DialogServiceBase, IDialogService
    {
        void IDialogService.ShowPopup(string viewname)
        {
            // Passes no notification and an empty callback, so whatever the dialog reports back is
            // dropped.
            ShowDialog<DialogNotification, IDialogConfirmation>(viewname, null, result =>
            {

            });
        }

        void IDialogService.ShowPopup(string viewname, IDialogNotification notification)
        {
            ShowDialog<IDialogNotification, IDialogConfirmation>(viewname, notification, result =>
            {
            });
        }

        void IDialogService.ShowPopup<T, T2>(string viewname, T notification, Action<T2> callback)
        {
            ShowDialog<T, T2>(viewname, notification, callback);
        }
    }

}
