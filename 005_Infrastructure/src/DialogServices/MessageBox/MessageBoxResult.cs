/*
 * Defines local copies of WPF's message box result, button and icon enums with identical numbers,
 * which lets MessageBoxService convert in both directions with plain casts.
 */
namespace Infrastructure.DialogServices.MessageBox
{
    /// <summary>
    /// Values follow WPF's MessageBoxResult exactly, including the jump from Cancel (2) to Yes (6).
    /// If any member were renumbered, the casts in MessageBoxService would misreport answers; 6
    /// must stay Yes.
    /// </summary>
    public enum MessageResult
    {
        //
        // Zusammenfassung:
        //     The message box returns no result.
        None = 0,
        //
        // Zusammenfassung:
        //     The result value of the message box is OK.
        OK = 1,
        //
        // Zusammenfassung:
        //     The result value of the message box is Cancel.
        Cancel = 2,
        //
        // Zusammenfassung:
        //     The result value of the message box is Yes.
        Yes = 6,
        //
        // Zusammenfassung:
        //     The result value of the message box is No.
        No = 7
    }

    /// <summary>
    /// Numbered like WPF's MessageBoxButton, which has no value 2. MessageBoxService casts these
    /// straight across, so the numbers must not change.
    /// </summary>
    public enum MessageButton
    {
        //
        // Zusammenfassung:
        //     The message box displays an OK button.
        OK = 0,
        //
        // Zusammenfassung:
        //     The message box displays OK and Cancel buttons.
        OKCancel = 1,
        //
        // Zusammenfassung:
        //     The message box displays Yes, No, and Cancel buttons.
        YesNoCancel = 3,
        //
        // Zusammenfassung:
        //     The message box displays Yes and No buttons.
        YesNo = 4
    }

    /// <summary>
    /// Several names share one value (16, 48 and 64), as in WPF's MessageBoxImage. Since ToString
    /// on a shared value returns one of its names without a fixed choice, Error may be logged as
    /// Hand or Stop.
    /// </summary>
    public enum MessageImage
    {
        //
        // Zusammenfassung:
        //     The message box contains no symbols.
        None = 0,
        //
        // Zusammenfassung:
        //     Synonymous with Error.
        Hand = 16,
        //
        // Zusammenfassung:
        //     Synonymous with Error.
        Stop = 16,
        //
        // Zusammenfassung:
        //     The message box contains a symbol consisting of white X in a circle with a red
        //     background. Hand
        Error = 16,
        //
        // Zusammenfassung:
        //     The message box contains a symbol consisting of a question mark in a circle.
        //     The question mark message symbol is no longer recommended because it does not
        //     clearly represent a particular type of message and because the phrasing of a
        //     message as a question could apply to any message type. In addition, users can
        //     confuse the message symbol question mark with Help information. Therefore,
        //     do not use this question mark message symbol in your message boxes. The system
        //     continues to support its inclusion only for backward compatibility.
        Question = 32,
        //
        // Zusammenfassung:
        //     The message box contains a symbol consisting of an exclamation point in a triangle
        //     with a yellow background.
        Exclamation = 48,
        //
        // Zusammenfassung:
        //     The message box contains a symbol consisting of an exclamation point in a triangle
        //     with a yellow background.
        Warning = 48,
        //
        // Zusammenfassung:
        //     The message box contains a symbol consisting of a lowercase letter i in a circle.
        Asterisk = 64,
        //
        // Zusammenfassung:
        //     The message box contains a symbol consisting of a lowercase letter i in a circle.
        Information = 64
    }
}
