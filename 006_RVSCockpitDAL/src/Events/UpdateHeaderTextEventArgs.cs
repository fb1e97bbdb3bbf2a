/*
 * Carries a header text as an event payload; the text stays writable after construction.
 */
namespace RVSCockpit.DAL.Events
{
    public class UpdateHeaderTextEventArgs
    {
        public UpdateHeaderTextEventArgs(string headerText)
        {
            HeaderText = headerText;
        }

        public string HeaderText { get; set; }
    } 
}
