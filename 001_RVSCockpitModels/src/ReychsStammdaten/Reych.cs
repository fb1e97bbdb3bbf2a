/*
 * The Reych's master data: number, name and GUID, this installation (MyInstance) and the RVS
 * instances known to it.
 */
using RVSCockpit.Models.ReychsDescriptor;
using System;
using System.Collections.Generic;

namespace RVSCockpit.Models.ReychsStammdaten
{
    public class Reych
    {
        public Reych()
        {
        }

        public Reych(Guid reychsGuid, int reychsnummer, string reychsname, LogServices.InstallationTypeEnum installationType, Guid instanceGuid, string systemName, string rittername)
        {
            ReychsGuid = reychsGuid;
            Reychsnummer = reychsnummer;
            Reychsname = reychsname;
            MyInstance = new RVSInstance(instanceGuid, installationType, systemName, rittername);
        }

        public int Reychsnummer { get; set; }
        public string Reychsname { get; set; }
        public Guid ReychsGuid { get; set; }
        public RVSInstance MyInstance { get; set; }
        public List<RVSInstance> RVSInstances { get; set; } = new List<RVSInstance>();

        /// <summary>Adds the instance, replacing one with the same GUID.</summary>
        public void AddRVS(RVSInstance instance)
        {
            RemoveRVS(instance.InstanceGuid);
            RVSInstances.Add(instance);
        }

        /// <summary>
        /// Adds the branch that answered with this binding file. Refused when the answer is for
        /// another Reych or the branch is connected already.
        /// </summary>
        public bool AddRVS(ResponseToken token)
        {
            var data = token.Response;
            if (data.ReychsToken?.Data?.ReychsGuid != ReychsGuid || RVSInstances.Exists(p => p.InstanceGuid == data.InstanceGuid))
                return false;
            RVSInstances.Add(new RVSInstance(data.InstanceGuid, data.InstallationType, data.SystemName, data.Rittername) { Created = data.Created });
            return true;
        }

        public void RemoveRVS(Guid instanceGuid) => RVSInstances.RemoveAll(p => p.InstanceGuid == instanceGuid);

        /// <summary>Forgets the Reych's identity and its other instances; this installation stays.</summary>
        public void RemoveReych()
        {
            Reychsnummer = 0;
            Reychsname = null;
            ReychsGuid = Guid.Empty;
            RVSInstances.Clear();
        }
    }
}
