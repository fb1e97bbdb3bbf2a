/*
 * The plain notification a dialog receives (its title) and the plain confirmation it hands back.
 */
namespace Infrastructure.DialogServices
{
    public class DialogNotification : IDialogNotification
    {
        public string Title { get; set; }
    }

    public class DialogConfirmation : IDialogConfirmation
    {
        public bool Confirmed { get; set; }
    }
}
