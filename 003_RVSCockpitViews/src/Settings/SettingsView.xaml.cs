/*
 * Settings host view that receives its region manager and log service through constructor
 * injection and logs the requested URI on each navigation into it. It accepts every request as a
 * navigation target, so Prism reuses one instance.
 */
using Prism.Regions;
using LogServices;
using System.Windows.Controls;

namespace RVSCockpit.Views.Settings
{
    public partial class SettingsView : UserControl, INavigationAware
    {
        private IRegionManager _regionManager = null;
        private ILogService _log;

        public SettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so InitializeComponent runs before the injected
        /// services are stored.
        /// </summary>
        public SettingsView(IRegionManager rm, ILogService log) :
            this()
        {
            _regionManager = rm;
            _log = log;
        }

        #region Implementation of INavigationAware

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _log.Information(LogItem.Create($"Navigate to {navigationContext.Uri.OriginalString}"));
        }

        #endregion
    }
}
