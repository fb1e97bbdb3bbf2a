/*
 * Prism module that registers the download and info/message view models with the container so they
 * can be resolved later. It keeps the injected region manager but does no region work.
 */
using Infrastructure;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using RVSCockpit.ViewModels.InfoAndMessage;
using RVSCockpit.ViewModels.Services;

namespace RVSCockpit.ViewModels.Settings
{
    public class ViewModelsModule : ModuleBase, IModule
    {
        private IRegionManager _regionManager;
        public ViewModelsModule(IRegionManager regionManager)
        {
            _regionManager = regionManager;
        }

        public void Initialize()
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Forwards to the empty Initialize, so initialisation adds nothing beyond the
            // registrations.
            Initialize();
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.Register<DownloadViewModel>();
            containerRegistry.Register<InfoAndMessageViewmodel>();
        }
    }
}
