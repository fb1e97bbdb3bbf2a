/*
 * Work argument for UnZipWrapper: archive, target directory, password kept out of logs, the
 * entries to extract and an extract-everything switch.
 */
using Destructurama.Attributed;
using System.Collections.Generic;

namespace RVSCockpit.DAL.Services
{
    public class UnZipArgs : IWorkArg
    {
        public string ZipFilename { get; set; }
        public string TargetDirectory { get; set; }
        [NotLogged]
        public string Password { get; set; }
        public List<Files4Zip> FilesToExtract { get; set; }
        public bool UnzipAll { get; set; }
    }
}
