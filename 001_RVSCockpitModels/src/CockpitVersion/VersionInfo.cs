/*
 * The cockpit's version file on the update server (for example VersionAussenstelle.xml): the next
 * version with its download address and whether it must be installed, and the release notes.
 * Status, message and the installed and product versions are filled in locally after the download.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using XmlServices;

namespace RVSCockpit.Models.CockpitVersion
{
    public class VersionInfo : XmlService
    {
        public enum VersionInfoStatus
        {
            Unknown, OK, Failed, NoInternet, NoUpdateAvailable, Ok = OK
        }

        public VersionInfoNextVersion NextVersion { get; set; } = new VersionInfoNextVersion();
        public string ReleaseInfo { get; set; }

        [XmlIgnore] public VersionInfoStatus StatusCode { get; set; }
        [XmlIgnore] public string Message { get; set; }
        [XmlIgnore] public string ProductVersion { get; set; }
        [XmlIgnore] public string InstalledVersion { get; set; }

        [XmlIgnore]
        public Version CurrentVersion => Version.TryParse(InstalledVersion, out Version v) ? v : new Version(0, 0);

        [XmlIgnore]
        public bool IsNewerVersionAvailable =>
            StatusCode == VersionInfoStatus.OK && NextVersion?.NextVersion != null && CurrentVersion < NextVersion.NextVersion;

        public static VersionInfo ToDocument(string filename) => ToDocument<VersionInfo>(filename);

        public static VersionInfo ToDocument(XmlDocument document)
        {
            using (var reader = new XmlNodeReader(document))
                return (VersionInfo)new XmlSerializer(typeof(VersionInfo)).Deserialize(reader);
        }
    }

    public class VersionInfoNextVersion
    {
        [XmlAttribute] public string UpgradeUrl { get; set; }
        [XmlAttribute] public bool MustUpdate { get; set; }
        [XmlText] public string Value { get; set; }

        [XmlIgnore]
        public Version NextVersion => Version.TryParse(Value, out Version v) ? v : null;
    }
}
