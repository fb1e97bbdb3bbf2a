// Stand-in for Prism.Unity (Prism is not served by the package registries here): the Unity
// bootstrapper's start sequence, the service-locator adapter and the module initialiser over the
// real Unity container.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CommonServiceLocator;
using Prism.Events;
using Prism.Ioc;
using Prism.Logging;
using Prism.Modularity;
using Prism.Regions;
using Unity;
using Unity.Lifetime;

namespace Prism.Unity
{
    public abstract class UnityBootstrapper
    {
        protected ILoggerFacade Logger { get; set; }
        protected IModuleCatalog ModuleCatalog { get; set; }
        protected DependencyObject Shell { get; set; }
        public IUnityContainer Container { get; protected set; }
        private bool useDefaultConfiguration;

        public void Run() => Run(true);

        /// <summary>
        /// Logger, module catalog, container and its configuration, service locator, shell,
        /// modules, and last OnInitialized.
        /// </summary>
        public virtual void Run(bool runWithDefaultConfiguration)
        {
            useDefaultConfiguration = runWithDefaultConfiguration;
            Logger = CreateLogger();
            Logger?.Log("Creating module catalog", Category.Debug, Priority.Low);
            ModuleCatalog = CreateModuleCatalog();
            ConfigureModuleCatalog();
            Container = CreateContainer();
            ConfigureContainer();
            ServiceLocator.SetLocatorProvider(() => Container.Resolve<IServiceLocator>());
            Shell = CreateShell();
            // This stub never attaches a region manager to the shell or updates regions before
            // InitializeShell, so regions declared in the shell are not filled from here, unlike
            // Prism's Unity bootstrapper, which does both.
            if (Shell != null) InitializeShell();
            if (Container.IsRegistered<IModuleManager>()) InitializeModules();
            OnInitialized();
            Logger?.Log("Bootstrapper sequence completed", Category.Debug, Priority.Low);
        }

        /// <summary>
        /// This stub's default logger is null, so the Logger?.Log calls write nothing and the
        /// container gets a null ILoggerFacade instance, unlike Prism, whose default is a
        /// TextLogger.
        /// </summary>
        protected virtual ILoggerFacade CreateLogger() => null;
        protected virtual IModuleCatalog CreateModuleCatalog() => new ModuleCatalog();
        protected virtual void ConfigureModuleCatalog() { }
        protected virtual IUnityContainer CreateContainer() => new UnityContainer();
        protected abstract DependencyObject CreateShell();
        protected virtual void InitializeShell() { }
        protected virtual void OnInitialized() { }

        protected virtual void ConfigureContainer()
        {
            Container.RegisterInstance(Logger);
            Container.RegisterInstance(ModuleCatalog);
            if (!useDefaultConfiguration) return;
            // These registrations always replace any the container already holds, unlike Prism,
            // which registers each default only when that type is missing.
            Container.RegisterType<IServiceLocator, UnityServiceLocatorAdapter>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IModuleInitializer, ModuleInitializer>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IModuleManager, ModuleManager>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IRegionManager, RegionManager>(new ContainerControlledLifetimeManager());
        }

        protected virtual void InitializeModules() => Container.Resolve<IModuleManager>().Run();
    }

    public class UnityServiceLocatorAdapter : ServiceLocatorImplBase
    {
        private readonly IUnityContainer container;
        public UnityServiceLocatorAdapter(IUnityContainer container) { this.container = container; }
        protected override object DoGetInstance(Type serviceType, string key) => container.Resolve(serviceType, key);
        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => container.ResolveAll(serviceType);
    }

    /// <summary>Prism's registry and provider over the Unity container.</summary>
    public class UnityContainerAdapter : IContainerRegistry, IContainerProvider
    {
        private readonly IUnityContainer container;
        public UnityContainerAdapter(IUnityContainer container) { this.container = container; }

        public IContainerRegistry Register<T>() { container.RegisterType<T>(); return this; }
        public IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom { container.RegisterType<TFrom, TTo>(); return this; }
        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom { container.RegisterType<TFrom, TTo>(new ContainerControlledLifetimeManager()); return this; }
        public IContainerRegistry RegisterForNavigation<TView>(string name) { container.RegisterType(typeof(object), typeof(TView), name); return this; }
        public T Resolve<T>() => container.Resolve<T>();
    }
}

namespace Prism.Modularity
{
    using Prism.Unity;

    /// <summary>Creates a module through the container, lets it register its types, then initialises it.</summary>
    public class ModuleInitializer : IModuleInitializer
    {
        private readonly IUnityContainer container;
        public ModuleInitializer(IUnityContainer container) { this.container = container; }

        public void Initialize(IModuleInfo moduleInfo)
        {
            // A module type that cannot be loaded or resolved throws its raw exception here,
            // unlike Prism, which wraps initialisation failures in a ModuleInitializeException.
            var module = (IModule)container.Resolve(Type.GetType(moduleInfo.ModuleType, true));
            var adapter = new UnityContainerAdapter(container);
            module.RegisterTypes(adapter);
            module.OnInitialized(adapter);
        }
    }
}
