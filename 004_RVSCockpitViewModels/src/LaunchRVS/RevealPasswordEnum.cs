/*
 * Two display modes for stored credentials, each with a German description.
 */
using System.ComponentModel;

namespace RVSCockpit.ViewModels.LaunchRVS
{
  public enum RevealPasswordEnum
    {
        [Description("Passwort und Benutzername verbergen")]
        Hidden ,
        [Description("Passwort im Klartext anzeigen")]
        ShowInClear,
        Masked = Hidden
    }
}
