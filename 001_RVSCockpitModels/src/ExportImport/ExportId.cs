/*
 * ExportId.xml inside a hand-over zip: the Reych, and the instances the database goes from and to.
 */
using RVSCockpit.Models.ReychsDescriptor;
using System;
using XmlServices;

namespace RVSCockpit.Models.ExportImport
{
    /// <summary>
    /// Written as ExportId.xml into a hand-over zip; Deserialize reads it back. It names the Reych
    /// and the source and target instances by GUID.
    /// </summary>
    public class ExportId : XmlService
    {
        public int Reychsnummer { get; set; }
        public string Reychsname { get; set; }
        public Guid ExportSourceGuid { get; set; }
        public Guid ExportTargetGuid { get; set; }
        /// <summary>
        /// Taken from the source instance's Rittername, not from the target's.
        /// </summary>
        public string ExportingRitter { get; set; }
        public DateTime ExportTimestamp { get; set; }

        /// <summary>
        /// Reads InstanceGuid from both instances and Rittername from the source, so neither from
        /// nor to may be null. The timestamp is local time at creation.
        /// </summary>
        public static ExportId Create(int reychsnummer, string reychsname, RVSInstance from, RVSInstance to) => new ExportId
        {
            Reychsnummer = reychsnummer,
            Reychsname = reychsname,
            ExportSourceGuid = from.InstanceGuid,
            ExportTargetGuid = to.InstanceGuid,
            ExportingRitter = from.Rittername,
            ExportTimestamp = DateTime.Now
        };

        /// <summary>
        /// Turns the XML text of ExportId.xml back into an object through XmlService's
        /// FromXmlString.
        /// </summary>
        public static ExportId Deserialize(string xml) => FromXmlString<ExportId>(xml);
    }
}
