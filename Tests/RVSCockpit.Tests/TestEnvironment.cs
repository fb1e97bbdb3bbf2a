/*
 * Joins the parts as the bootstrapper and its modules do: a Unity container with the log, a registry
 * that points at a fresh temporary folder, the settings, the event aggregator, the dialog and
 * process services registered by InfrastructureModule as the bootstrapper initialises it, the
 * downloads behind the log interceptor, set as the service locator. Only the views stay out, since
 * WPF does not run here.
 */
using CommonServiceLocator;
using Infrastructure;
using LogServices;
using Prism.Events;
using Prism.Regions;
using Prism.Unity;
using RVSCockpit.Models.RVS15Version;
using RVSCockpit.DAL.Services;
using RVSCockpit.DAL.WebServices;
using RVSCockpit.Models.CockpitVersion;
using RVSCockpit.Models.ReychsStammdaten;
using SettingsService;
using SettingsService.Interfaces;
using System;
using System.IO;
using Unity;
using Unity.Interception;
using Unity.Interception.ContainerIntegration;
using Unity.Interception.Interceptors.InstanceInterceptors.InterfaceInterception;
using Unity.Lifetime;

namespace RVSCockpit.Tests
{
    public class TestEnvironment
    {
        public TestEnvironment(InstallationTypeEnum installationType = InstallationTypeEnum.ZentraleRVS)
        {
            BasePath = Path.Combine(Path.GetTempPath(), "rvscockpit-tests", Guid.NewGuid().ToString("N"));
            Registry = new RegistryService(new MockRegistry(installationType, BasePath));
            Directory.CreateDirectory(Registry.RVSPath);
            Container = new UnityContainer();
            Container.RegisterInstance<IRegistryService>(Registry);
            Container.RegisterInstance<ILogService>(new LogService(Path.Combine(BasePath, "log", "cockpit.log")));
            Container.RegisterInstance<IEventAggregator>(new EventAggregator());
            Container.RegisterType<IRegionManager, RegionManager>(new ContainerControlledLifetimeManager());
            Settings = new SettingsManager(Registry);
            Settings.Reych = new Reych(Guid.NewGuid(), 42, "Testreych", installationType, Guid.NewGuid(), "PC1", "Rt Tester");
            Container.RegisterInstance<ISettingsManager>(Settings);
            Container.AddNewExtension<Interception>();
            Container.RegisterType<IUnZipWrapper, UnZipWrapper>(new Interceptor<InterfaceInterceptor>(), new InterceptionBehavior<LogInterceptor>());
            Container.RegisterType<IDownloadFileSync, DownloadFileSync>(new Interceptor<InterfaceInterceptor>(), new InterceptionBehavior<LogInterceptor>());
            Container.RegisterType<IDownloadRvs<VersionInfo>, DownloadRvsCockpit>(new Interceptor<InterfaceInterceptor>(), new InterceptionBehavior<LogInterceptor>());
            Container.RegisterType<IDownloadRvs<DbUpdateInfo>, DownloadRvs15Update>(new Interceptor<InterfaceInterceptor>(), new InterceptionBehavior<LogInterceptor>());
            Container.Resolve<InfrastructureModule>().Initialize();
            Container.RegisterInstance(new VersionInfo(), new ContainerControlledLifetimeManager());
            Activate();
        }

        /// <summary>Popups and file dialogs are answered by the test from now on.</summary>
        public PopupAnswer AnswerPopups()
        {
            var answer = new PopupAnswer(Container);
            Container.RegisterInstance<Infrastructure.DialogServices.IDialogService>(answer);
            return answer;
        }

        /// <summary>Makes this environment the one that static lookups through the service locator see.</summary>
        public void Activate() => ServiceLocator.SetLocatorProvider(() => new UnityServiceLocatorAdapter(Container));

        public string BasePath { get; }
        public RegistryService Registry { get; }
        public SettingsManager Settings { get; }
        public UnityContainer Container { get; }
    }
}
