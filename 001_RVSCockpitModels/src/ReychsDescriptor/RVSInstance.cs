/*
 * One RVS installation of a Reych: its GUID, installation type, computer and Rittername, and when
 * the database was last handed over to it or taken over from it.
 */
using LogServices;
using System;

namespace RVSCockpit.Models.ReychsDescriptor
{
    public class RVSInstance
    {
        public RVSInstance()
        {
        }

        public RVSInstance(Guid instanceGuid, InstallationTypeEnum installationType, string systemName, string rittername)
        {
            InstanceGuid = instanceGuid;
            InstallationType = installationType;
            SystemName = systemName;
            Rittername = rittername;
            Created = DateTime.Now;
        }

        public Guid InstanceGuid { get; set; }
        public InstallationTypeEnum InstallationType { get; set; }
        public string SystemName { get; set; }
        public string Rittername { get; set; }
        public DateTime Created { get; set; }
        public DateTime? LastExportToTimestamp { get; set; }
        public DateTime? LastImportFromTimestamp { get; set; }

        public override string ToString() => $"{InstallationType} {SystemName}({Rittername}) {InstanceGuid}";
    }
}
