/*
 * Defines the contracts for showing file, folder and popup dialogs, and for the objects a popup
 * receives and hands back: a notification carrying a title, and a confirmation carrying whether
 * the user confirmed.
 */
using Infrastructure.FrameworkDialogs;
using System;

namespace Infrastructure.DialogServices
{
    public interface IDialogService
    {
        bool? ShowOpenFileDialog(IOpenFileDialog openFileDialog);

        bool? ShowSaveFileDialog(ISaveFileDialog saveFileDialog);

        /// <summary>
        /// Folder browsing answers with the local DialogResult enum rather than a nullable bool.
        /// </summary>
        DialogResult ShowFolderBrowserDialog(IFolderBrowserDialog folderBrowserDialog);
        void ShowPopup(string viewname, IDialogNotification notification);
        /// <summary>
        /// The new() constraints let an implementation create either type itself; T2 is the
        /// confirmation type passed to the callback.
        /// </summary>
        void ShowPopup<T, T2>(string view, T notification, Action<T2> callback) where T : IDialogNotification, new() where T2 : IDialogConfirmation, new();
        void ShowPopup(string viewname);
    }
    
    public interface IDialogAware
    {
        Action<object> FinishDialog { get; set; }
        Action<object> OnActivate { get; set; }
        RelayCommand CancelCommand { get; }
        
    }
   
    public interface IDialogConfirmation
    {
        bool Confirmed { get; set; }
    }

    public interface IDialogNotification
    {
        string Title { get; set; }
    }

    /// <summary>
    /// Binds a notification to one confirmation type, so its callback receives exactly that type.
    /// </summary>
    public interface IDialogNotification<T> : IDialogNotification where T : IDialogConfirmation
    {
        Action<T> FinalizeCallback { get; set; }
    }
    
}
