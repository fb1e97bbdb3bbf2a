/*
 * Prism events and their payloads for a download: a start event carrying version information, a
 * cancel event without payload, and a completion event telling how the download ended.
 */
using Prism.Events;
using RVSCockpit.Models.CockpitVersion;

namespace RVSCockpit.DAL.Events
{
    /// <summary>
    /// Startet den Cockpit-Download
    /// Parameter <see cref="RvsCockpitDownloadStartEventArgs.VersionInfo"/>
    /// enthält den Dateinamen mit Laufwerk und Verzeichnis unter welchem RVSCockpitDownloadFileStart.zip 
    /// gespeichert wird.
    /// </summary>
    public class RvsCockpitDownloadStartEvent : PubSubEvent<RvsCockpitDownloadStartEventArgs> { }

    public class RvsCockpitDownloadStartEventArgs
    {
        public RvsCockpitDownloadStartEventArgs(VersionInfo versionInfo)
        {
            VersionInfo = versionInfo;
        }

        public VersionInfo VersionInfo { get; private set; }
    }

    /// <summary>
    /// Bricht den Download ab ohne die RVSCockpitDownloadFileStart.zip noch auszupacken.
    /// </summary>
    public class RvsCockpitDownloadCancelEvent : PubSubEvent {}  // Bricht den RVSDownload ab

    /// <summary>
    /// Download ist abgeschlossen.
    /// </summary>
    public class RvsCockpitDownloadFileCompletedEvent : PubSubEvent<RvsCockpitDownloadFileCompletedEventArgs> { }

    public class RvsCockpitDownloadFileCompletedEventArgs
    {
        public RvsCockpitDownloadFileCompletedEventArgs(CompletionCode code)
        {
            Code = code;
        }

        /// <summary>
        /// The setter is internal, so only this assembly can change the code after construction.
        /// </summary>
        public CompletionCode Code { get; internal set; }

        /// <summary>
        /// Tells apart a normal end, a cancel and an end caused by an exception.
        /// </summary>
        public enum CompletionCode
        {
            Normal,
            Cancelled,
            Exception,
            Ok = Normal, Fertig = Normal, Sucess = Normal, Error = Exception
        }


    }

}
