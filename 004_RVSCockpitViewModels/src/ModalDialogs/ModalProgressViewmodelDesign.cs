/*
 * Gives the designer a progress dialog with a sample message, a design worker, every button
 * visible and enabled, and an indeterminate bar. It relies on the parameterless constructors, so
 * no log or event aggregator is needed.
 */
using Prism.Mvvm;
using RVSCockpit.DAL.Services;

namespace RVSCockpit.ViewModels.ModalDialogs
{
    public class ModalProgressViewmodelDesign : ModalProgressViewmodel
    {
        public ModalProgressViewmodelDesign()
        {
            ProgressMessage = "Download: Filename.zip 56 Mb von 234MB";
            WorkHorse = new WorkerForDesign();
            IsCancelButtonVisible = true;
            IsFinishButtonVisible = true;
            IsStartVisible = true;
            IsStartEnabled = true;
            IsIndeterminate = true;
        }
    }
}
