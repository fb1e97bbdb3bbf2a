/*
 * Gives the screen designer a message popup with a title, two visible buttons with sample labels,
 * and an Information message with long multi-line text. It uses the parameterless base
 * constructor, so no log service, commands or OnActivate handler are created.
 */
using Infrastructure.Events;
using LogServices;
using Prism.Mvvm;

namespace RVSCockpit.ViewModels.PopupOverlay
{
    public  class MessagePopupDesignVM : MessagePopupViewmodel
    {
        public MessagePopupDesignVM() : base()
        {
            // The notification is assigned through PopupMessage, so its property-change
            // notification fires just as it does at runtime.
            PopupMessage = new MessagePopupNotification
            {
                Title="Message Title",
                CancelButton= new ButtonInfo() {IsVisible=true,  Label="Abbrecher" },
                OKButton= new ButtonInfo(){IsVisible=true, Label="Fertigdrücker"},
                Message= new SetMessageEventArgs(InfoTypes.Information, @"Der super Text der anzuzeigen ist.
Lorem ipsum dolor sit amet, consetetur sadipscing elitr, sed diam nonumy eirmod tempor invidunt ut labore et dolore magna aliquyam erat, sed diam voluptua. At vero eos et accusam et justo duo dolores et ea rebum. Stet clita kasd gubergren, no sea takimata sanctus est Lorem ipsum dolor sit amet.")
            };
        }
    }
}
