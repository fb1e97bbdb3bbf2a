/*
 * Input for the local update run; Password carries NotLogged, so destructured logging of the
 * object, as Run does, leaves it out.
 */
using Destructurama.Attributed;
using RVSCockpit.DAL.Services;
using RVSCockpit.Models.RVS15Version;

namespace RVSCockpit.DAL.UpdateRVS
{
    public class UpdateRVS15LocalArgs : IWorkArg
    {
        public string UpdateZipFilename { get; set; }

        [NotLogged]
        public string Password { get; set; }
        public DbUpdateInfo DbUpdateInfo { get; set; }

        public int Reychsnummer { get; set; }
    }
}
