/*
 * Designer sample for the status bar. The parameterless base constructor wires no services or
 * events, and fixed values show a long wrapping request message with an indeterminate, visible
 * progress bar.
 */
using Prism.Events;
using RVSCockpit.DAL.Services;
using Infrastructure.Events;
using LogServices;
using SettingsService;
using SettingsService.Events;
using SettingsService.Interfaces;

namespace RVSCockpit.ViewModels.InfoAndMessage
{
    public class InfoAndMessageDesignVM : InfoAndMessageViewmodel
    {
        public InfoAndMessageDesignVM() : base()
        {
         
            InfoText = "Das ist eine der besonders langen Nachrichten die auch über die Zeile gehen könnten, und so geht es lustig und munter immer weiter";
            InfoType = InfoTypes.Request;
            loggedInInfo = "Einer tuts";
            IsIndeterminate = true;
            IsProgressVisible = true;
        }
    }
}
