/*
 * Work argument holding an executable file name, a working directory and a start mode.
 */
using RVSCockpit.Models.ReychsDescriptor;

namespace RVSCockpit.DAL.Services
{
    public class RunRvsArgs : IWorkArg
    {
        public string RvsExeFilename { get; set; }
        public string WorkingDirectory { get; set; }
        public Startmode Startmode { get; set; }
    }
}
