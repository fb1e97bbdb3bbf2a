/*
 * Prism pub/sub event that carries database update information from publishers to subscribers
 * through the event aggregator.
 */
using Prism.Events;
using RVSCockpit.Models.RVS15Version;

namespace RVSCockpit.ViewModels.Services
{
    public class UpdateRvsDbEvent : PubSubEvent<UpdateRvsDbEventArgs>
    {

    }

    public class UpdateRvsDbEventArgs
    {
        public DbUpdateInfo DbInfo { get; set; }
    }
}
