/*
 * Fills the export dialog with design-time sample values on top of the parameterless base
 * constructor: matching passwords, a long comment, title and button text, a hidden password and an
 * empty target path.
 */
namespace RVSCockpit.ViewModels.LaunchRVS
{
    using Infrastructure.Events;
    using LogServices;
    using RVSCockpit.DAL.Services;

    public class ExportDialogVmDesign : ExportDialogViewmodel
    {
        public ExportDialogVmDesign()
        {
            // The base constructor has already built the commands; this call replaces them with
            // new instances.
            SetupCommands();
            Password = "1 gutes Beispiel.";
            Password2 = "1 gutes Beispiel.";
            Message = new SetMessageEventArgs(InfoTypes.Error, "Das ist eine Nachricht damit der Benutzer weiss was so arg schief läuft.\n auch mit zwei zeilen");
            Title =  "RVS Import/Export";
            OkButtonText = "Weitergeben";
            PathToExportedRvs = "";
            Comment = "Lorem ipsum dolor sit amet, consetetur sadipscing elitr, sed diam nonumy eirmod tempor invidunt ut labore et dolore magna aliquyam erat, sed diam voluptua.";
            RevealPassword = RevealPasswordEnum.Hidden;
            // weil eindeutig ein Designer-Modus kein Zugriff auf die Settings möglich ist
            _IsPasswordSaved = false;
            WeitergabeUebernahme = "Weitergabe an Rt Tralala";
            // Replaces the message set earlier, so the designer shows this one.
            Message = new Infrastructure.Events.SetMessageEventArgs(Infrastructure.Events.InfoTypes.Error, "Lorem ipsum dolor sit amet, consetetur sadipscing elitr, sed diam nonumy eirmod tempor invidunt ut labore et dolore magna aliquyam erat, sed diam voluptua.");

        }
    }
}
