/*
 * Work argument for ZipWrapper: archive name, archive comment, password kept out of logs and the
 * files to pack.
 */
using Destructurama.Attributed;
using System.Collections.Generic;

namespace RVSCockpit.DAL.Services
{
    // Build-Parameter für das Erstellen einer Zip-Datei. 
    public class ZipArgs : IWorkArg
    {
        public string ZipFilename { get; set; }
        public string Comment { get; set; }
        [NotLogged]
        public string Password { get; set; }
        public List<Files4Zip> FilesToZip { get; set; }
    }
}
