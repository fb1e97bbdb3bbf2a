/*
 * Supplies design-time sample values for the start dialog. It fills the header and title with
 * fixed text and turns on every button flag and the indeterminate bar, so the designer shows all
 * elements.
 */
namespace RVSCockpit.ViewModels.ModalDialogs
{
    using Prism.Events;
    using Prism.Mvvm;
    using Prism.Regions;
    using Infrastructure.DialogServices;
    using Infrastructure.Events;

    /// <summary>
    /// Design-Viewmodel für Startrvs15
    /// </summary>
    public class StartRVS15VMDesign : StartRVS15Viewmodel
    {
        public StartRVS15VMDesign()
        {
            HeaderText = "RVS17 wird gestartet, bitte warten ...";
            Title = "Starte RVS17";
            IsCancelButtonVisible = true;
            IsFinishButtonVisible = true;
            IsStartVisible = true;
            IsStartEnabled = true;
            IsIndeterminate = true;
        }
    }
}
