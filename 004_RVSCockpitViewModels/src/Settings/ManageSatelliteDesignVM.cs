/*
 * Builds a design-time version of the branch list without dependency injection. It fills the
 * inherited settings and registry fields with in-memory objects and registers three sample branch
 * installations. It then turns them into row view models and presets two sort markers, so the
 * designer shows a filled list.
 */
using System;
using System.Collections.ObjectModel;
using RVSCockpit.Models.ReychsDescriptor;

namespace RVSCockpit.ViewModels.Settings
{
    using LaunchRVS;

    public class ManageSatelliteDesignVM : ManageSatelliteViewmodel
	{
        public ManageSatelliteDesignVM()
		{
            settings = new SettingsService.SettingsManager();
            InstallType = LogServices.InstallationTypeEnum.SatRvs;
            // The mock registry is built from InstallType, so InstallType has to be assigned
            // before this line.
            registry = new LogServices.RegistryService(new LogServices.MockRegistry(InstallType));

            settings.Reych.AddRVS(new RVSInstance(Guid.NewGuid(), LogServices.InstallationTypeEnum.SatRvs, "PC1", "Jk Werkerl"));
            settings.Reych.AddRVS(new RVSInstance(Guid.NewGuid(), LogServices.InstallationTypeEnum.SatRvs, "HomePC", "Rt UHN-Synn"));
            var mockRvs = new RVSInstance(Guid.NewGuid(), LogServices.InstallationTypeEnum.SatRvs, "Entwickler", "Rt Krypto-Graf");
            mockRvs.LastExportToTimestamp = new DateTime(2017, 4, 25);
            mockRvs.LastImportFromTimestamp = new DateTime(2017, 5, 6);
            settings.Reych.AddRVS(mockRvs);
            // HeaderSort must exist before RVSInstances is assigned, because the RVSInstances
            // setter calls HeaderSort.Reset().
            HeaderSort = new RVSHeaderSortViewmodel();
            var rvssVm = RVSInstanceViewmodels.GetRVSInstances(settings, registry);
            if (rvssVm?.Count > 0) {
                // Flags the second row as having a stored password, so the designer also shows
                // that row state.
                rvssVm[1].HasCredentialsStored = true;
            }
            RVSInstances = new ObservableCollection<RVSInstanceViewmodel>(rvssVm);

            // These markers are set after the RVSInstances assignment because that setter resets
            // every sort marker to Unknown.
            HeaderSort.SortOrderRittername = RVSHeaderSortViewmodel.SortOrderEnum.Up;
            HeaderSort.SortOrderCreated = RVSHeaderSortViewmodel.SortOrderEnum.Down;

            Header = "RVS Installationen";
        }
	}
}
