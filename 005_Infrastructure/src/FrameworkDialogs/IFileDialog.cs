/*
 * Describes file-open, file-save and folder-browse dialogs as settable option sets, plus a
 * DialogResult enum for their outcomes. The open and save variants share IFileDialog and add only
 * their own flags. The property names match those on the standard Windows file and folder dialog
 * classes, so an implementation can map them one to one where the target property is writable.
 */
namespace Infrastructure.FrameworkDialogs
{
   public interface IFileDialog
    {
        bool AddExtension { get; set; }

        bool CheckFileExists { get; set; }

        bool CheckPathExists { get; set; }

        string DefaultExt { get; set; }

        string FileName { get; set; }

        string[] FileNames { get; set; }

        /// <summary>
        /// When it is handed to a standard Windows dialog, the filter must be description|pattern
        /// pairs joined by bars, such as Text files|*.txt|All files|*.*; a malformed string makes
        /// those dialogs throw.
        /// </summary>
        string Filter { get; set; }

        string InitialDirectory { get; set; }

        string Title { get; set; }
    }

    public interface IFolderBrowserDialog
    {
        string Description { get; set; }

        string SelectedPath { get; set; }

        bool ShowNewFolderButton { get; set; }
    }

    public interface IOpenFileDialog : IFileDialog
    {
        bool Multiselect { get; set; }
    }

    public interface ISaveFileDialog : IFileDialog
    {
        bool CreatePrompt { get; set; }

        bool OverwritePrompt { get; set; }
    }

    /// <summary>
    /// Numbered like Windows Forms' DialogResult, from None (0) to No (7), so a cast between the
    /// two keeps each meaning; 6 is Yes in both.
    /// </summary>
    public enum DialogResult
    {
        // Zusammenfassung:
        //     Indicates that the dialog box return value is Nothing (for example, the dialog
        //     box was canceled using the Close button on the title bar).
        None = 0,
        //
        // Zusammenfassung:
        //     Indicates that the dialog box return value is OK (usually sent from a button
        //     labeled OK).
        OK = 1,
        //
        // Zusammenfassung:
        //     Indicates that the dialog box return value is Cancel (usually sent from a button
        //     labeled Cancel).
        Cancel = 2,
        //
        // Zusammenfassung:
        //     Indicates that the dialog box return value is Abort (usually sent from a button
        //     labeled Abort).
        Abort = 3,
        //
        // Zusammenfassung:
        //     Indicates that the dialog box return value is Retry (usually sent from a button
        //     labeled Retry).
        Retry = 4,
        //
        // Zusammenfassung:
        //     Indicates that the dialog box return value is Ignore (usually sent from a button
        //     labeled Ignore).
        Ignore = 5,
        //
        // Zusammenfassung:
        //     Indicates that the dialog box return value is Yes (usually sent from a button
        //     labeled Yes).
        Yes = 6,
        //
        // Zusammenfassung:
        //     Indicates that the dialog box return value is No (usually sent from a button
        //     labeled No).
        No = 7,
    }
}
