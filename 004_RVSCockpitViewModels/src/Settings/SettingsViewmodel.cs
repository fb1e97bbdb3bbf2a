/*
 * Bindable settings view model that only stores the Prism RegionManager passed in; the
 * parameterless constructor leaves it null.
 */
using Prism.Regions;
using Prism.Mvvm;
using Prism.Events;

namespace RVSCockpit.ViewModels.Settings
{
    public class SettingsViewmodel : BindableBase
    {
        private RegionManager regionManager;

        public SettingsViewmodel() { }

        public SettingsViewmodel(RegionManager _rm)
        {
            regionManager = _rm;
        }
    }
}
