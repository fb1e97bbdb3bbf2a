/*
 * Prism module of the views: gives each view its view model (XView gets XViewmodel), registers
 * the screens for navigation under their class names, the modal windows under the names the view
 * models resolve them by, and places the menu entries, the status bar, the popups and the settings
 * tabs in their regions.
 */
using Infrastructure;
using Infrastructure.Constants;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using RVSCockpit.ViewModels.LaunchRVS;
using RVSCockpit.ViewModels.Menu;
using RVSCockpit.ViewModels.ModalDialogs;
using RVSCockpit.Views.InfoAndMessage;
using RVSCockpit.Views.LaunchRVS;
using RVSCockpit.Views.Menu;
using RVSCockpit.Views.ModalDialogs;
using RVSCockpit.Views.PopupOverlay;
using RVSCockpit.Views.RVSBackup;
using RVSCockpit.Views.Settings;
using System.Linq;
using Unity;

namespace RVSCockpit.Views
{
    /// <summary>
    /// Gets the region manager and the Unity container by constructor injection. RegisterTypes uses
    /// the container directly alongside the containerRegistry that Prism hands in.
    /// </summary>
    public class ViewsModule : ModuleBase, IModule
    {
        private readonly IRegionManager regionManager;
        private readonly IUnityContainer container;

        public ViewsModule(IRegionManager regionManager, IUnityContainer container)
        {
            this.regionManager = regionManager;
            this.container = container;
        }

        /// <summary>
        /// The new keyword hides ModuleBase's method. Because the class lists IModule again,
        /// Prism's calls through IModule land on these methods.
        /// </summary>
        public new void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Maps a view to the type in the view-model assembly whose simple name is the view's
            // name plus "model". For example, LaunchRVSView maps to LaunchRVSViewmodel. Namespaces
            // are ignored, the first match wins, and a view without a match gets null.
            ViewModelLocationProvider.SetDefaultViewTypeToViewModelTypeResolver(view =>
                typeof(MenuViewmodel).Assembly.GetTypes().FirstOrDefault(model => model.Name == view.Name + "model"));

            // Each screen is registered under its class name, so navigating with nameof of the
            // view finds it.
            containerRegistry.RegisterForNavigation<LaunchRVSView>(nameof(LaunchRVSView));
            containerRegistry.RegisterForNavigation<SettingsView>(nameof(SettingsView));
            containerRegistry.RegisterForNavigation<BackupRestoreView>(nameof(BackupRestoreView));
            containerRegistry.RegisterForNavigation<DbUpdateView>(nameof(DbUpdateView));
            containerRegistry.RegisterForNavigation<AppSettingsView>(nameof(AppSettingsView));
            containerRegistry.RegisterForNavigation<UpdateCockpitView>(nameof(UpdateCockpitView));

            // Named registrations: resolving these modal views needs the same RegionNameConstants
            // name or class name. The export and import dialogs below are registered without a
            // name.
            container.RegisterType<IModalProgessWorkerView, ModalProgessView>(RegionNameConstants.ModalProgessView);
            container.RegisterType<IModalProgressView<PasswordPromptNotification, PasswordPromptConfirmation>, PasswordPromptView>(RegionNameConstants.PasswordPromptView);
            container.RegisterType<IStartRVS15View, StartRVS15View>(nameof(StartRVS15View));
            container.RegisterType<IModalDialogView<ExportDialogViewmodel, ExportDialogResult>, ExportDialogView>();
            container.RegisterType<IModalDialogView<ImportDialogViewmodel, ImportDialogResult>, ImportDialogView>();
        }

        /// <summary>
        /// Runs after RegisterTypes. Registering a view with a region makes Prism create it when
        /// that region appears in the Shell.
        /// </summary>
        public new void OnInitialized(IContainerProvider containerProvider)
        {
            regionManager.RegisterViewWithRegion(RegionNameConstants.MenuView, typeof(MenuView));
            regionManager.RegisterViewWithRegion(RegionNameConstants.MenuListRegion, typeof(LaunchRVSMenuItemView));
            regionManager.RegisterViewWithRegion(RegionNameConstants.MenuListRegion, typeof(BackupRestoreMenuItemView));
            regionManager.RegisterViewWithRegion(RegionNameConstants.InfoRegion, typeof(InfoAndMessageView));
            // The message, update-required and install-type popups all share PopupContainerRegion.
            regionManager.RegisterViewWithRegion(RegionNameConstants.PopupContainerRegion, typeof(MessagePopupView));
            regionManager.RegisterViewWithRegion(RegionNameConstants.PopupContainerRegion, typeof(UpdateRequiredView));
            regionManager.RegisterViewWithRegion(RegionNameConstants.PopupContainerRegion, typeof(InstallTypePopUpView));
            // SettingsSubTabView is the one view in SettingsTabRegion. The five tabs after it go
            // to SettingsSubTabRegion.
            regionManager.RegisterViewWithRegion(RegionNameConstants.SettingsTabRegion, typeof(SettingsSubTabView));
            regionManager.RegisterViewWithRegion(RegionNameConstants.SettingsSubTabRegion, typeof(DbUpdateView));
            regionManager.RegisterViewWithRegion(RegionNameConstants.SettingsSubTabRegion, typeof(UpdateCockpitView));
            regionManager.RegisterViewWithRegion(RegionNameConstants.SettingsSubTabRegion, typeof(AppSettingsView));
            regionManager.RegisterViewWithRegion(RegionNameConstants.SettingsSubTabRegion, typeof(ManageSatelliteView));
            regionManager.RegisterViewWithRegion(RegionNameConstants.SettingsSubTabRegion, typeof(AboutView));
        }
    }
}
