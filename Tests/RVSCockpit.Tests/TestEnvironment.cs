/*
 * Joins the parts as the bootstrapper does: a Unity container with the log, a registry that points
 * at a fresh temporary folder, the settings and the event aggregator, set as the service locator.
 */
using CommonServiceLocator;
using LogServices;
using Prism.Events;
using Prism.Unity;
using RVSCockpit.Models.ReychsStammdaten;
using SettingsService;
using SettingsService.Interfaces;
using System;
using System.IO;
using Unity;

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
            Settings = new SettingsManager(Registry);
            Settings.Reych = new Reych(Guid.NewGuid(), 42, "Testreych", installationType, Guid.NewGuid(), "PC1", "Rt Tester");
            Container.RegisterInstance<ISettingsManager>(Settings);
            Container.RegisterType<RVSCockpit.DAL.Services.IUnZipWrapper, RVSCockpit.DAL.Services.UnZipWrapper>();
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocatorAdapter(Container));
        }

        public string BasePath { get; }
        public RegistryService Registry { get; }
        public SettingsManager Settings { get; }
        public UnityContainer Container { get; }
    }
}
