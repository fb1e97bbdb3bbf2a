/*
 * Settings tab view model whose only behaviour is taking its tab header text from the project
 * resources.
 */
using Prism.Regions;

using RVSCockpit.ViewModels.Properties;

namespace RVSCockpit.ViewModels.Settings
{
    public class SettingsSubTabViewmodel : TabBaseViewmodel
    {
        public SettingsSubTabViewmodel()
        {
            Header = Resources.TabHeaderSettings;
        }
    }
}
