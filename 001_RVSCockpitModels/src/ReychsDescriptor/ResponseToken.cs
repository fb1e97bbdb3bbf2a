/*
 * The binding file a branch sends back to the central installation: the Reych's token it was
 * given and the branch's own GUID, installation type and names.
 */
using LogServices;
using System;
using XmlServices;

namespace RVSCockpit.Models.ReychsDescriptor
{
    public class ResponseToken : XmlService
    {
        public ResponseData Response { get; set; }

        public static ResponseToken ToDocument(string filename) => ToDocument<ResponseToken>(filename);
    }

    public class ResponseData
    {
        public DateTime Created { get; set; }
        public InstallationTypeEnum InstallationType { get; set; }
        public Guid InstanceGuid { get; set; }
        public ReychsToken ReychsToken { get; set; }
        public string Rittername { get; set; }
        public string SystemName { get; set; }
    }
}
