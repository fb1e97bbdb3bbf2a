/*
 * The program's log: every entry is written through Serilog to a rolling file, with the caller's
 * file, member and line. It also serves as Prism's logger facade.
 */
using Destructurama;
using Prism.Logging;
using Serilog;
using Serilog.Events;
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace LogServices
{
    /// <summary>
    /// The LogItem overloads end in three caller-info parameters that the compiler fills at each
    /// call bound to this interface, so callers pass only the item. The string-template overloads
    /// carry no caller data. A call bound to a LogService-typed reference gets the class's plain
    /// defaults instead, because its parameters lack the attributes.
    /// </summary>
    public interface ILogService
    {
        void Verbose(LogItem item, [CallerFilePath] string sourceFile = null, [CallerMemberName] string sourceMember = null, [CallerLineNumber] int sourceLine = 0);
        void Debug(LogItem item, [CallerFilePath] string sourceFile = null, [CallerMemberName] string sourceMember = null, [CallerLineNumber] int sourceLine = 0);
        void Debug(string messageTemplate, params object[] propertyValues);
        void Information(LogItem item, [CallerFilePath] string sourceFile = null, [CallerMemberName] string sourceMember = null, [CallerLineNumber] int sourceLine = 0);
        void Information(string messageTemplate, params object[] propertyValues);
        void Warning(LogItem item, [CallerFilePath] string sourceFile = null, [CallerMemberName] string sourceMember = null, [CallerLineNumber] int sourceLine = 0);
        void Error(LogItem item, [CallerFilePath] string sourceFile = null, [CallerMemberName] string sourceMember = null, [CallerLineNumber] int sourceLine = 0);
        void Error(Exception exception, LogItem item, [CallerFilePath] string sourceFile = null, [CallerMemberName] string sourceMember = null, [CallerLineNumber] int sourceLine = 0);
        void Error(string messageTemplate, params object[] propertyValues);
    }

    /// <summary>A message template with its values, as Serilog takes them.</summary>
    public class LogItem
    {
        public string Template { get; private set; }
        public object[] Values { get; private set; }

        /// <summary>
        /// Keeps the template and values as given, but a null values array, as from
        /// Create(template, null), becomes an empty array. For example, Create("Call {Method}",
        /// "Svc.Run") gives Values ["Svc.Run"], which fills {Method}.
        /// </summary>
        public static LogItem Create(string template, params object[] values)
        {
            return new LogItem { Template = template, Values = values ?? new object[0] };
        }
    }

    public class LogService : ILogService, ILoggerFacade
    {
        private readonly ILogger logger;

        /// <summary>
        /// The folder of logFile is created before the file sink is configured, so the sink has a
        /// folder to open the file in.
        /// </summary>
        public LogService(string logFile)
        {
            LogFile = logFile;
            Directory.CreateDirectory(Path.GetDirectoryName(logFile));
            // Verbose is the minimum level, so every entry reaches the file. Daily rolling makes
            // Serilog add the date to each file's name, and shared lets more than one process
            // append to it. The output template prints the Source property that Write and Log
            // attach.
            logger = new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .Destructure.UsingAttributes()
                .WriteTo.File(logFile, rollingInterval: RollingInterval.Day, shared: true,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] {Source}: {Message:lj}{NewLine}{Exception}")
                .CreateLogger();
        }

        /// <summary>
        /// This is the path as passed in; with daily rolling, the files on disk carry a date in
        /// their names.
        /// </summary>
        public string LogFile { get; }

        /// <summary>
        /// Adds Source as file name, member and line, then hands the template, values and any
        /// exception to Serilog at the given level. For example, C:\src\Shell.cs, Start and 42 give
        /// "Shell.cs.Start(42)".
        /// </summary>
        private void Write(LogEventLevel level, Exception e, LogItem item, string file, string member, int line)
        {
            logger.ForContext("Source", $"{Path.GetFileName(file)}.{member}({line})")
                .Write(level, e, item.Template, item.Values);
        }

        public void Verbose(LogItem item, string sourceFile = null, string sourceMember = null, int sourceLine = 0) => Write(LogEventLevel.Verbose, null, item, sourceFile, sourceMember, sourceLine);
        public void Debug(LogItem item, string sourceFile = null, string sourceMember = null, int sourceLine = 0) => Write(LogEventLevel.Debug, null, item, sourceFile, sourceMember, sourceLine);
        /// <summary>
        /// These string-template overloads go straight to the logger, without a Source property.
        /// </summary>
        public void Debug(string messageTemplate, params object[] propertyValues) => logger.Debug(messageTemplate, propertyValues);
        public void Information(LogItem item, string sourceFile = null, string sourceMember = null, int sourceLine = 0) => Write(LogEventLevel.Information, null, item, sourceFile, sourceMember, sourceLine);
        public void Information(string messageTemplate, params object[] propertyValues) => logger.Information(messageTemplate, propertyValues);
        public void Warning(LogItem item, string sourceFile = null, string sourceMember = null, int sourceLine = 0) => Write(LogEventLevel.Warning, null, item, sourceFile, sourceMember, sourceLine);
        public void Error(LogItem item, string sourceFile = null, string sourceMember = null, int sourceLine = 0) => Write(LogEventLevel.Error, null, item, sourceFile, sourceMember, sourceLine);
        public void Error(Exception exception, LogItem item, string sourceFile = null, string sourceMember = null, int sourceLine = 0) => Write(LogEventLevel.Error, exception, item, sourceFile, sourceMember, sourceLine);
        public void Error(string messageTemplate, params object[] propertyValues) => logger.Error(messageTemplate, propertyValues);

        /// <summary>
        /// Prism's facade maps Exception to Error, Warn to Warning, Info to Information and any
        /// other category to Debug; priority is not used.
        /// </summary>
        public void Log(string message, Category category, Priority priority)
        {
            var level = category == Category.Exception ? LogEventLevel.Error
                : category == Category.Warn ? LogEventLevel.Warning
                : category == Category.Info ? LogEventLevel.Information : LogEventLevel.Debug;
            // The text goes in as the value of a fixed template, so braces in Prism's message are
            // not read as placeholders; :l writes it without quotes.
            logger.ForContext("Source", "Prism").Write(level, "{Message:l}", message);
        }
    }
}
