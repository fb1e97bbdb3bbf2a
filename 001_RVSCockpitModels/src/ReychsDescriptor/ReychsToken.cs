/*
 * The registration file that the central installation hands to a branch: the Reych's GUID, name
 * and number.
 */
using System;
using XmlServices;

namespace RVSCockpit.Models.ReychsDescriptor
{
    public class ReychsToken : XmlService
    {
        public ReychsData Data { get; set; }

        public static ReychsToken ToDocument(string filename) => ToDocument<ReychsToken>(filename);
    }

    public class ReychsData
    {
        public Guid ReychsGuid { get; set; }
        public string ReychsName { get; set; }
        public int Reychsnummer { get; set; }
    }
}
