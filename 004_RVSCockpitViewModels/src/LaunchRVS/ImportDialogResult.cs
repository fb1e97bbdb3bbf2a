/*
 * Carries an import dialog's answer: the password, the save flag, the file name and the ExportId.
 * NotLogged keeps the password out of destructured log output, as in the export result.
 */
namespace RVSCockpit.ViewModels.LaunchRVS
{
    using Destructurama.Attributed;
    using RVSCockpit.ViewModels.ModalDialogs;
    using RVSCockpit.Models.ExportImport;

    public class ImportDialogResult : ModalDialogResult
    {
        [NotLogged]
        /// <summary>mit diesem Passwort soll die DB verschlüsselt werden</summary>
        public string Password { get; set; }
        /// <summary>Ist das Passwort zu speichern</summary>
        public bool SavePassword { get; set; }
        /// <summary>Dateiname der zu importierenden RVS</summary>
        public string FileName { get; set; }

        public ExportId ExportId { get; set; }
    }
}
