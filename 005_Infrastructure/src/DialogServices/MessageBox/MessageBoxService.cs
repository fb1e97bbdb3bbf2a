/*
 * Shows modal message boxes through WPF's MessageBox, or through the Xceed toolkit's MessageBox
 * when button captions must change, and logs each one around the blocking call. Every overload
 * runs the same steps. When a service locator is set, it tries to resolve an ILogService and logs
 * the text, the button set and any icon, together with the caller file, member and line that the
 * compiler supplies. It then shows the box, casts the answer to MessageResult by number, logs that
 * result and returns it. Logging is optional: without a locator or a registered log service the
 * box still appears and nothing is written.
 */
using System.Windows;

using LogServices;

using CommonServiceLocator;

using System.Runtime.CompilerServices;

using Xceed;
using Xceed.Wpf.Toolkit;

namespace Infrastructure.DialogServices.MessageBox
{
    public static class MessageBoxService
    {
        /// <summary>
        /// Shows the text with the standard OK button only, so the log entry names
        /// MessageBoxButton.OK instead of a parameter. The caller-info parameters are filled in by
        /// the compiler and are not meant to be passed by hand.
        /// </summary>
        public static MessageResult Show(string messageBoxText, [CallerFilePath] string sourceFile = null, [CallerMemberName] string sourceMember = null, [CallerLineNumber] int sourceLine = 0)
        {
            // Stays null when no locator is set, so the null-conditional log calls below are
            // skipped and only the box is shown.
            ILogService logger = null;
            if (ServiceLocator.IsLocationProviderSet)
            {
                logger = ServiceLocator.Current.TryResolve<ILogService>();
                logger?.Information(LogItem.Create($"{messageBoxText}, Button={MessageBoxButton.OK}"), sourceFile, sourceMember, sourceLine);
            }

            // The WPF result is cast by number, and MessageResult uses the same values: a click on
            // OK (1) comes back as MessageResult.OK.
            MessageResult result = (MessageResult)System.Windows.MessageBox.Show(messageBoxText);

            // Written after the modal call returns, so the two entries bracket the user's
            // decision; this entry does not carry the forwarded caller location.
            logger?.Information(LogItem.Create($"MessageBoxResult={result}"));
            return result;
        }

        /// <summary>
        /// Same steps as the text-only overload, plus a window caption; the caption itself is not
        /// logged.
        /// </summary>
        public static MessageResult Show(string messageBoxText, string caption, [CallerFilePath] string sourceFile = null, [CallerMemberName] string sourceMember = null, [CallerLineNumber] int sourceLine = 0)
        {
            ILogService logger = null;
            if (ServiceLocator.IsLocationProviderSet)
            {
                logger = ServiceLocator.Current.TryResolve<ILogService>();
                logger?.Information(LogItem.Create($"{messageBoxText}, Button={MessageBoxButton.OK}"), sourceFile, sourceMember, sourceLine);
            }

            MessageResult result = (MessageResult)System.Windows.MessageBox.Show(messageBoxText, caption);

            logger?.Information(LogItem.Create($"MessageBoxResult={result}"));
            return result;
        }

        public static MessageResult Show(string messageBoxText, string caption, MessageButton button, [CallerFilePath] string sourceFile = null, [CallerMemberName] string sourceMember = null, [CallerLineNumber] int sourceLine = 0)
        {
            ILogService logger = null;
            if (ServiceLocator.IsLocationProviderSet)
            {
                logger = ServiceLocator.Current.TryResolve<ILogService>();
                logger?.Information(LogItem.Create($"{messageBoxText}, Button={button}"), sourceFile, sourceMember, sourceLine);
            }

            // MessageButton shares WPF's numbering, so YesNo (4) casts to MessageBoxButton.YesNo.
            MessageResult result = (MessageResult)System.Windows.MessageBox.Show(messageBoxText, caption, (System.Windows.MessageBoxButton)button);

            logger?.Information(LogItem.Create($"MessageBoxResult={result}"));
            return result;
        }

        public static MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageImage icon, [CallerFilePath] string sourceFile = null, [CallerMemberName] string sourceMember = null, [CallerLineNumber] int sourceLine = 0)
        {
            ILogService logger = null;
            if (ServiceLocator.IsLocationProviderSet)
            {
                logger = ServiceLocator.Current.TryResolve<ILogService>();
                // The icon is logged by its enum name; see MessageImage for why a shared value may
                // print under a different name than the one passed.
                logger?.Information(LogItem.Create($"{messageBoxText}, Button={button}, Icon={icon}"), sourceFile, sourceMember, sourceLine);
            }

            MessageResult result = (MessageResult)System.Windows.MessageBox.Show(messageBoxText, caption, (System.Windows.MessageBoxButton)button, (System.Windows.MessageBoxImage)icon);

            logger?.Information(LogItem.Create($"MessageBoxResult={result}"));
            return result;
        }

        /// <summary>
        /// Adds the preselected answer, which is passed to WPF but left out of the log entry.
        /// </summary>
        public static MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageImage icon, MessageResult defaultResult, [CallerFilePath] string sourceFile = null, [CallerMemberName] string sourceMember = null, [CallerLineNumber] int sourceLine = 0)
        {
            ILogService logger = null;
            if (ServiceLocator.IsLocationProviderSet)
            {
                logger = ServiceLocator.Current.TryResolve<ILogService>();
                logger?.Information(LogItem.Create($"{messageBoxText}, Button={button}, Icon={icon}"), sourceFile, sourceMember, sourceLine);
            }
            MessageResult result = (MessageResult)System.Windows.MessageBox.Show(messageBoxText, caption, (System.Windows.MessageBoxButton)button, (System.Windows.MessageBoxImage)icon, (System.Windows.MessageBoxResult)defaultResult);

            logger?.Information(LogItem.Create($"MessageBoxResult={result}"));
            return result;
        }

        /// <summary>
        /// Uses the Xceed toolkit's box so the four button captions can be replaced; they default
        /// to German labels. Because they sit before the caller-info parameters, callers give
        /// captions by name or position and leave the last three to the compiler.
        /// </summary>
        public static MessageResult ShowWithCustomButton(string messageBoxText, string caption, MessageButton button, MessageImage icon, string OKButtonContent = "Ok", string YesButtonContent = "Ja", string NoButtonContent = "Nein", string CancelButtonContent = "Abbrechen", [CallerFilePath] string sourceFile = null, [CallerMemberName] string sourceMember = null, [CallerLineNumber] int sourceLine = 0)
        {
            ILogService logger = null;
            if (ServiceLocator.IsLocationProviderSet)
            {
                logger = ServiceLocator.Current.TryResolve<ILogService>();
                logger?.Information(LogItem.Create($"{messageBoxText}, Button={button}, Icon={icon}"), sourceFile, sourceMember, sourceLine);
            }
            // A new Style carries each caption as a setter on the matching Xceed content property.
            // A caption only shows when the chosen MessageButton includes its button: YesNo
            // displays just the Yes and No captions.
            Style messageBoxStyle = new Style();
            messageBoxStyle.Setters.Add(new Setter(Xceed.Wpf.Toolkit.MessageBox.OkButtonContentProperty, OKButtonContent));
            messageBoxStyle.Setters.Add(new Setter(Xceed.Wpf.Toolkit.MessageBox.YesButtonContentProperty, YesButtonContent));
            messageBoxStyle.Setters.Add(new Setter(Xceed.Wpf.Toolkit.MessageBox.NoButtonContentProperty, NoButtonContent));
            messageBoxStyle.Setters.Add(new Setter(Xceed.Wpf.Toolkit.MessageBox.CancelButtonContentProperty, CancelButtonContent));

            // Xceed's Show returns a WPF MessageBoxResult, which is cast by number like the other
            // overloads.
            MessageResult result = (MessageResult)Xceed.Wpf.Toolkit.MessageBox.Show(messageBoxText, caption, (System.Windows.MessageBoxButton)button, (System.Windows.MessageBoxImage)icon, messageBoxStyle);

            logger?.Information(LogItem.Create($"MessageBoxResult={result}"));
            return result;
        }


    }
}
