/*
 * Button choices for the popup overlay: Ok and Cancel.
 */
namespace RVSCockpit.ViewModels.PopupOverlay
{
    public enum Buttons
    {
        Ok,
        Cancel
    }
}
