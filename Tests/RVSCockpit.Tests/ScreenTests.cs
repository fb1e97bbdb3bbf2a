/*
 * Replaces the region manager with a recorder to check where the menu and settings commands
 * navigate. It also checks that an app setting is saved to the registry and read back, and that
 * the status bar shows a message published on the event aggregator.
 */
using Infrastructure.Events;
using Prism.Events;
using Prism.Regions;
using RVSCockpit.ViewModels.InfoAndMessage;
using RVSCockpit.ViewModels.LaunchRVS;
using RVSCockpit.ViewModels.Menu;
using RVSCockpit.ViewModels.RVSBackup;
using RVSCockpit.ViewModels.Settings;
using SettingsService;
using System;
using System.Collections.Generic;
using Unity;
using Xunit;

namespace RVSCockpit.Tests
{
    /// <summary>Menu, settings and status bar, through their view models.</summary>
    public class ScreenTests
    {
        /// <summary>Records the navigation requests that the shell's regions would carry out.</summary>
        private class NavigationLog : IRegionManager
        {
            /// <summary>
            /// Requests are kept in call order, each as region name and source joined by a slash.
            /// </summary>
            public List<string> Requests { get; } = new List<string>();
            public IRegionCollection Regions { get; } = new RegionCollection();
            /// <summary>
            /// OriginalString keeps the relative view name exactly as it was passed.
            /// </summary>
            public void RequestNavigate(string regionName, Uri source) => Requests.Add(regionName + "/" + source.OriginalString);
            public void RequestNavigate(string regionName, string source) => Requests.Add(regionName + "/" + source);
            /// <summary>
            /// Registers nothing and returns the recorder itself.
            /// </summary>
            public IRegionManager RegisterViewWithRegion(string regionName, Type viewType) => this;
        }

        [Fact]
        public void MenuAndSettingsNavigateToTheirScreens()
        {
            var env = new TestEnvironment();
            var regions = new NavigationLog();
            // This instance replaces the environment's own region manager registration, so view
            // models resolved afterwards get the recorder.
            env.Container.RegisterInstance<IRegionManager>(regions);
            var settingsOpened = false;
            // The settings button must publish this event besides navigating.
            env.Container.Resolve<IEventAggregator>().GetEvent<NavigateSettingsEvent>().Subscribe(_ => settingsOpened = true);

            env.Container.Resolve<MenuViewmodel>().SettingsClickCommand.Execute();
            // These menu items are created with new, so their requests can reach the recorder only
            // through the service locator, which resolves from the same container.
            new LaunchRVSMenuItemViewmodel().NavigateCommand.Execute();
            new BackupRestoreMenuItemViewmodel().NavigateCommand.Execute();
            env.Container.Resolve<AppSettingsViewmodel>().CmdGotoUpdate.Execute();

            Assert.True(settingsOpened);
            // The order matches the order in which the four commands ran.
            Assert.Equal(new[] { "MainContentRegion/SettingsView", "MainContentRegion/LaunchRVSView", "MainContentRegion/BackupRestoreView", "SettingsSubTabRegion/UpdateCockpitView" }, regions.Requests);
        }

        [Fact]
        public void AppSettingsAreSavedForTheNextStart()
        {
            var env = new TestEnvironment();
            var appSettings = env.Container.Resolve<AppSettingsViewmodel>();

            bool? shown = null;
            // The handler reads the property when the event is raised, so a value of false shows
            // that the event came after the new value was set.
            appSettings.PropertyChanged += (sender, e) => shown = appSettings.Check4UpdateAtStartup;
            appSettings.Check4UpdateAtStartup = false;
            Assert.Equal(false, shown);
            appSettings.SaveCommand.Execute();

            // A new manager over the same registry sees only what SaveCommand wrote.
            Assert.False(new SettingsManager(env.Registry).CheckForUpdateAtStartup);

            var activated = false;
            appSettings.IsActiveChanged += (sender, e) => activated = true;
            var requeried = false;
            appSettings.ShowUpdatePopupCommand.CanExecuteChanged += (sender, e) => requeried = true;
            // Setting IsActive must raise IsActiveChanged and also requery the update popup
            // command.
            appSettings.IsActive = true;
            Assert.True(activated);
            Assert.True(requeried);
        }

        [Fact]
        public void StatusBarShowsTheLatestMessage()
        {
            var env = new TestEnvironment();
            var statusBar = env.Container.Resolve<InfoAndMessageViewmodel>();

            env.Container.Resolve<IEventAggregator>().GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.Warning, "Keine Internetverbindung."));

            Assert.Equal("Keine Internetverbindung.", statusBar.InfoText);
            Assert.Equal(InfoTypes.Warning, statusBar.InfoType);
            // The design-time view model supplies fixed text.
            Assert.Equal("Einer tuts", new InfoAndMessageDesignVM().LoggedInInfo);
        }
    }
}
