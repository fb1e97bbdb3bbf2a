/*
 * Infrastructure's module. The Bootstrapper initialises it while it configures the container: it
 * registers the dialog service, the framework file and folder dialogs and the process helper. As a
 * catalog module, once the Shell is there, it puts the popup overlay into its region.
 */
using Infrastructure.DialogServices;
using Infrastructure.DialogServices.Wpf;
using Infrastructure.FrameworkDialogs;
using Infrastructure.ProcessServices;
using Infrastructure.Views;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Unity;
using Unity.Lifetime;

namespace Infrastructure
{
    public class InfrastructureModule : ModuleBase, IModule
    {
        private readonly IUnityContainer container;
        private readonly IRegionManager regions;

        public InfrastructureModule(IUnityContainer container, IRegionManager regions)
        {
            this.container = container;
            this.regions = regions;
        }

        public new void Initialize()
        {
            container.RegisterType<IDialogService, DialogService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IOpenFileDialog, FileDialogOptions>();
            container.RegisterType<ISaveFileDialog, FileDialogOptions>();
            container.RegisterType<IFolderBrowserDialog, FolderBrowserOptions>();
            container.RegisterType<IProcessHelper, ProcessHelper>();
        }

        public new void OnInitialized(IContainerProvider containerProvider)
        {
            InfrastructureViews.Register(regions);
        }
    }
}
