/*
 * The dialogs' WPF views don't run here: this dialog service shows a popup the way the program's
 * does, minus the views, by activating the popup's own view model (XView has XViewmodel) and
 * letting the test press its buttons; a file dialog answers with the next file the test picks,
 * and is cancelled where the test picks null.
 * Modal windows are answered the same way: the test presses the dialog view model's buttons, and
 * the progress window runs its worker to the end.
 */
using Infrastructure.DialogServices;
using Infrastructure.FrameworkDialogs;
using RVSCockpit.DAL.Services;
using RVSCockpit.ViewModels.ModalDialogs;
using RVSCockpit.ViewModels.PopupOverlay;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Unity;

namespace RVSCockpit.Tests
{
    public class PopupAnswer : IDialogService
    {
        private readonly IUnityContainer container;
        public PopupAnswer(IUnityContainer container) { this.container = container; }

        public Action<object> Answer { get; set; } = popup => ((MessagePopupViewmodel)popup).OKCommand.Execute();
        public Queue<string> PickedFiles { get; } = new Queue<string>();

        public void ShowPopup<T, T2>(string view, T notification, Action<T2> callback) where T : IDialogNotification, new() where T2 : IDialogConfirmation, new()
        {
            var popup = (IDialogAware)container.Resolve(typeof(MessagePopupViewmodel).Assembly.GetTypes().First(t => t.Name == view + "model"));
            popup.FinishDialog = result => callback((T2)result);
            popup.OnActivate(notification);
            Answer(popup);
        }

        public bool? ShowOpenFileDialog(IOpenFileDialog openFileDialog) => Pick(openFileDialog);
        public bool? ShowSaveFileDialog(ISaveFileDialog saveFileDialog) => Pick(saveFileDialog);

        private bool Pick(IFileDialog dialog)
        {
            var file = PickedFiles.Dequeue();
            if (file == null) return false;
            dialog.FileName = file;
            return true;
        }

        public DialogResult ShowFolderBrowserDialog(IFolderBrowserDialog folderBrowserDialog) => throw new NotSupportedException();
        public void ShowPopup(string viewname, IDialogNotification notification) =>
            ShowPopup<DialogNotification, DialogConfirmation>(viewname, notification as DialogNotification, result => { });
        public void ShowPopup(string viewname) => throw new NotSupportedException();
    }

    public class ModalDialogAnswer<TViewModel, TResult> : IModalDialogView<TViewModel, TResult>
        where TResult : IModalDialogResult
        where TViewModel : IModalDialogViewmodel<TResult>
    {
        private readonly Action<TViewModel> answer;
        public ModalDialogAnswer(Action<TViewModel> answer) { this.answer = answer; }

        public TResult ShowDialog(TViewModel dialog)
        {
            var result = default(TResult);
            dialog.CloseWindow = r => result = r;
            answer(dialog);
            return result;
        }
    }

    public class ProgressRunsToTheEnd : IModalProgessWorkerView
    {
        public ModalProgessDialogResult ShowDialog<TWorker, TWorkArg>(TWorker worker, TWorkArg arg) where TWorker : IProgressWorker where TWorkArg : IWorkArg
        {
            return new ModalProgessDialogResult { Result = worker.Run(CancellationToken.None, arg).State };
        }

        public void InitializeComponent() { }
        public bool? ShowDialog() => throw new NotSupportedException();
    }
}
