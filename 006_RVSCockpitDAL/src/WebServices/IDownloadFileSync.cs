/*
 * Restartable download contract with an added blocking call that returns a DownloadFileResponse.
 */
using RVSCockpit.Models.RVS15Version;

namespace RVSCockpit.DAL.WebServices
{
    public interface IDownloadFileSync : IRestartableFileDownloadAsync
    {
        DownloadFileResponse DownloadFile(string uri, string filename);
    }
}
