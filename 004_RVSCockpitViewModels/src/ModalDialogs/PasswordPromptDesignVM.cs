/*
 * Fills the password prompt with sample data for the designer: matching passwords, a two-line
 * error message, the confirmation field switched on and a title. Because it uses the parameterless
 * constructor, both commands stay null.
 */
namespace RVSCockpit.ViewModels.ModalDialogs
{
    /// <summary>
    /// Designer Viewmodel für das Passwort-Dialogfenster
    /// </summary>
    public class PasswordPromptDesignVM : PasswordPromptViewmodel
    {
        public PasswordPromptDesignVM()
        {
            Password = "abcdef";
            Password2 = "abcdef";
            Message = new Infrastructure.Events.SetMessageEventArgs(Infrastructure.Events.InfoTypes.Error, "Das ist eine Nachricht damit der Benutzer weiss was so arg schief läuft.\n auch mit zwei zeilen");
            ShowPasswordConfirmation = true;
            PasswordTitle = "Allgemeine Aktualisierung";
        }
    }
}
