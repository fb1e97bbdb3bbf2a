/*
 * Custom exception with the three usual constructors: no message, a message, and a message plus an
 * inner exception that the base Exception keeps as InnerException.
 */
using System;

namespace RVSCockpit.ViewModels.ModalDialogs
{
    public class WorkHorseAlreadyRunningException : Exception
    {

        public WorkHorseAlreadyRunningException() { }
        public WorkHorseAlreadyRunningException(string Message) : base(Message) { }

        public WorkHorseAlreadyRunningException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
