/*
 * Backs the application menu with two commands. The settings command navigates the main content
 * region to the settings view and then publishes a settings-navigation event. The exit command
 * asks ExitApplicationService to end the application; it is created on first access, and its
 * can-execute check always returns true.
 */
namespace RVSCockpit.ViewModels.Menu
{
    using Prism.Events;
    using Prism.Mvvm;
    using Prism.Regions;

    using Infrastructure.DialogServices;
    using Infrastructure.Events;
    using Infrastructure.Services;
    using System;

    public class MenuViewmodel : BindableBase
    {
        IRegionManager regionManager;
        IEventAggregator ev;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="_regMgr"></param>
        /// <param name="_ev"></param>
        public MenuViewmodel(IRegionManager _regMgr, IEventAggregator _ev)
        {
            regionManager = _regMgr;
            ev = _ev;
            SettingsClickCommand = new RelayCommand(OpenSettings);
        }

        public RelayCommand SettingsClickCommand { get; private set; }
        private void OpenSettings()
        {
            // Navigation is requested before the event is published, so subscribers are notified
            // after the request has been made.
            regionManager.RequestNavigate("MainContentRegion", new Uri("SettingsView", UriKind.Relative));
            ev.GetEvent<NavigateSettingsEvent>().Publish(new NavigateSettingsEventArgs());
        }          

        // Das Enable von "Beenden ist erst mal immer an"
        private RelayCommand _CmdExit;
        public RelayCommand CmdExit
        {
            get
            {
                return _CmdExit ?? (_CmdExit = new RelayCommand(ExecuteCmdExit, CanExecuteCmdExit));
            }
        }

        private void ExecuteCmdExit()
        {
            ExitApplicationService.ExitApplication(false);
        }

        private bool CanExecuteCmdExit()
        {
            return true;
        }

    }
}
