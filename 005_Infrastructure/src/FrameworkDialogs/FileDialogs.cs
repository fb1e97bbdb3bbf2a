/*
 * The framework's own file and folder dialogs behind the option sets of IFileDialog.cs. Each
 * ShowDialog copies the options into a new framework dialog, shows it and copies the chosen
 * file or folder back.
 */
namespace Infrastructure.FrameworkDialogs
{
    /// <summary>
    /// One option set serves both dialogs. Multiselect is read only by OpenFileDialog, and
    /// CreatePrompt and OverwritePrompt only by SaveFileDialog.
    /// </summary>
    public class FileDialogOptions : IOpenFileDialog, ISaveFileDialog
    {
        public bool AddExtension { get; set; } = true;
        public bool CheckFileExists { get; set; }
        public bool CheckPathExists { get; set; } = true;
        public string DefaultExt { get; set; }
        public string FileName { get; set; }
        public string[] FileNames { get; set; }
        public string Filter { get; set; }
        public string InitialDirectory { get; set; }
        public string Title { get; set; }
        public bool Multiselect { get; set; }
        public bool CreatePrompt { get; set; }
        public bool OverwritePrompt { get; set; } = true;
    }

    public class FolderBrowserOptions : IFolderBrowserDialog
    {
        public string Description { get; set; }
        public string SelectedPath { get; set; }
        public bool ShowNewFolderButton { get; set; } = true;
    }

    public class OpenFileDialog
    {
        public bool? ShowDialog(IOpenFileDialog options)
        {
            // Multiselect is set here because CopyTo handles only the members shared through
            // IFileDialog.
            var dlg = new Microsoft.Win32.OpenFileDialog { Multiselect = options.Multiselect };
            FileDialog.CopyTo(options, dlg);
            // The dialog's bool? is returned unchanged, so callers check for true before they
            // trust FileName.
            var result = dlg.ShowDialog();
            // Copies back whatever the result, cancel included.
            FileDialog.CopyBack(dlg, options);
            return result;
        }
    }

    public class SaveFileDialog
    {
        public bool? ShowDialog(ISaveFileDialog options)
        {
            // The save-only prompts are set here; CopyTo handles the shared members.
            var dlg = new Microsoft.Win32.SaveFileDialog { CreatePrompt = options.CreatePrompt, OverwritePrompt = options.OverwritePrompt };
            FileDialog.CopyTo(options, dlg);
            var result = dlg.ShowDialog();
            FileDialog.CopyBack(dlg, options);
            return result;
        }
    }

    public class FolderBrowserDialog
    {
        public DialogResult ShowDialog(IFolderBrowserDialog options)
        {
            // A null SelectedPath is passed as an empty string. The using disposes the Forms
            // dialog after the chosen path has been read.
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog { Description = options.Description, SelectedPath = options.SelectedPath ?? "", ShowNewFolderButton = options.ShowNewFolderButton })
            {
                // The cast turns the Forms result into the DialogResult type that this class
                // returns.
                var result = (DialogResult)dlg.ShowDialog();
                // Written back whatever the result, so a cancel still overwrites SelectedPath with
                // the dialog's value.
                options.SelectedPath = dlg.SelectedPath;
                return result;
            }
        }
    }

    internal static class FileDialog
    {
        public static void CopyTo(IFileDialog options, Microsoft.Win32.FileDialog dlg)
        {
            dlg.AddExtension = options.AddExtension;
            dlg.CheckFileExists = options.CheckFileExists;
            dlg.CheckPathExists = options.CheckPathExists;
            // Null options are passed as empty strings.
            dlg.DefaultExt = options.DefaultExt ?? "";
            dlg.FileName = options.FileName ?? "";
            dlg.Filter = options.Filter ?? "";
            dlg.InitialDirectory = options.InitialDirectory ?? "";
            dlg.Title = options.Title ?? "";
        }

        public static void CopyBack(Microsoft.Win32.FileDialog dlg, IFileDialog options)
        {
            // Both the single name and the array are copied back, for single-file and multiselect
            // callers alike.
            options.FileName = dlg.FileName;
            options.FileNames = dlg.FileNames;
        }
    }
}
