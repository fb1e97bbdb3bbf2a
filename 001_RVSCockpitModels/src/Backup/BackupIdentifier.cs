/*
 * BackupId.xml inside a backup zip: the format version, the GUID of the installation that made it,
 * when it was made and the database file's last update time.
 */
using RVSCockpit.Models.ReychsStammdaten;
using System;
using XmlServices;

namespace RVSCockpit.Models.Backup
{
    public class BackupIdentifier : XmlService
    {
        public const string CurrentVersion = "V3";

        public string BackupVersion { get; set; }
        public string BackupId { get; set; }
        public DateTime BackupTimeStamp { get; set; }
        public DateTime RvsTimeStamp { get; set; }

        public static BackupIdentifier Create(Reych reych) => new BackupIdentifier
        {
            BackupVersion = CurrentVersion,
            BackupId = reych.MyInstance?.InstanceGuid.ToString(),
            BackupTimeStamp = DateTime.Now
        };

        public static BackupIdentifier Deserialize(string xml) => FromXmlString<BackupIdentifier>(xml);
    }
}
