/*
 * Puts Infrastructure's own dialog views into the regions where the dialog service looks for
 * them: the popup overlay into PopupRegion.
 */
using Infrastructure.DialogServices.Views;
using Prism.Regions;

namespace Infrastructure.Views
{
    public static class InfrastructureViews
    {
        public static void Register(IRegionManager regions)
        {
            regions.RegisterViewWithRegion("PopupRegion", typeof(PopUpContainerView));
        }
    }
}
