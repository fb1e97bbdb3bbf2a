/*
 * The popups' WPF views don't run here: this dialog service shows a popup the way the program's
 * does, minus the views, by activating the popup's own view model and pressing its OK button.
 */
using Infrastructure.DialogServices;
using Infrastructure.FrameworkDialogs;
using RVSCockpit.ViewModels.PopupOverlay;
using System;
using Unity;

namespace RVSCockpit.Tests
{
    public class PopupAnswer : IDialogService
    {
        private readonly IUnityContainer container;
        public PopupAnswer(IUnityContainer container) { this.container = container; }

        public void ShowPopup<T, T2>(string view, T notification, Action<T2> callback) where T : IDialogNotification, new() where T2 : IDialogConfirmation, new()
        {
            var popup = container.Resolve<MessagePopupViewmodel>();
            popup.FinishDialog = result => callback((T2)result);
            popup.OnActivate(notification);
            popup.OKCommand.Execute();
        }

        public bool? ShowOpenFileDialog(IOpenFileDialog openFileDialog) => throw new NotSupportedException();
        public bool? ShowSaveFileDialog(ISaveFileDialog saveFileDialog) => throw new NotSupportedException();
        public DialogResult ShowFolderBrowserDialog(IFolderBrowserDialog folderBrowserDialog) => throw new NotSupportedException();
        public void ShowPopup(string viewname, IDialogNotification notification) => throw new NotSupportedException();
        public void ShowPopup(string viewname) => throw new NotSupportedException();
    }
}
