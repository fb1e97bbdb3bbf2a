/*
 * Stage labels sent with progress events so listeners can tell unpacking, packing, copying,
 * downloading and hash checking apart.
 */
namespace RVSCockpit.DAL.Services
{
    internal class DALConstants
    {
        internal const string Entpacke = "Entpacke";
        internal const string Packe = "Packe";
        internal const string Kopiere = "Kopiere";
        internal const string Download = "Download";
        internal const string VerifyHash = "Prüfe";
    }
}
