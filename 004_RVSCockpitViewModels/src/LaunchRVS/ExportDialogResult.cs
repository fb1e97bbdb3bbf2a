/*
 * Carries the export dialog's answer: the result state, target file, comment, password and whether
 * to save the password. NotLogged keeps the password out of destructured log output.
 */
namespace RVSCockpit.ViewModels.LaunchRVS
{
    using Destructurama.Attributed;
    using RVSCockpit.ViewModels.ModalDialogs;

    public class ExportDialogResult : ModalDialogResult
    {
        public ExportDialogResult()
        {
            SavePassword = false;
        }

        [NotLogged]
        public string Password { get; set; }
        public bool SavePassword { get; set; }
        public string DestinationFileName { get; set; }
        public string Comment { get; set; }
    }
}
