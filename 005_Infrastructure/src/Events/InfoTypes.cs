/*
 * Defines InfoTypes, five levels numbered 0 (Off) to 4 (Question).
 */
using LogServices;

using Prism.Events;

namespace Infrastructure.Events
{
    public enum InfoTypes
    {
        Off, Info, Warning, Error, Question,
        NONE = Off, None = Off, Clear = Off,
        INFO = Info, Information = Info, InfoMessage = Info, ShowInfoMessage = Info, ShowHintMessage = Info, Positive = Info, Ok = Info,
        WARNING = Warning, ShowWarningMessage = Warning, Alert = Warning, TooltipWarning = Warning,
        ERROR = Error, ShowErrorMessage = Error, Negative = Error,
        QUESTION = Question, Request = Question
    }
}
