/*
 * Settings sub-tab view that writes a log entry whenever the selected sub-tab changes and whenever
 * navigation reaches it. Unity fills the region manager and the log service through the two
 * [Unity.Dependency] properties once the object has been built.
 */
using Prism.Regions;
using LogServices;
using System.Windows.Controls;

namespace RVSCockpit.Views.Settings
{
    public partial class SettingsSubTabView : UserControl, INavigationAware
    {
        private IRegionManager regions = null;
        private ILogService _log;

        public SettingsSubTabView()
        {
            InitializeComponent();
            // The handler is attached in code rather than in XAML, and it logs through the
            // injected Log property.
            tabSubControl.SelectionChanged += TabSubControl_SelectionChanged;
        }

        private void TabSubControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Log.Information(LogItem.Create("Selection changed"));
        }

        [Unity.Dependency]
        public IRegionManager Regions
        {
            get { return regions; }
            set { regions = value; }
        }

        [Unity.Dependency]
        public ILogService Log
        {
            get { return _log; }
            set { _log = value; }
        }

        #region Implementation of INavigationAware

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this existing instance for every navigation request
            // to this view instead of creating a new one.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            Log.Information(LogItem.Create($"Navigate to AppSettingsView"));
        }

        #endregion
    }
}
