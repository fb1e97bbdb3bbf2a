/*
 * Designer-time data for the launch view. It builds its own settings manager and a registry
 * service over a mock Sbay registry, fills sample version strings and three demo instances, and
 * selects one of them as current owner. The settings' owner guid and export timestamp are then set
 * to match that selection.
 */
using Destructurama.Attributed;
using LogServices;
using Prism.Mvvm;
using RVSCockpit.DAL.Services;
using RVSCockpit.Models.ReychsDescriptor;
using RVSCockpit.Models.ReychsStammdaten;
using SettingsService;
using SettingsService.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Security;
using Infrastructure;
using Prism;
using Prism.Events;
using Prism.Regions;
using Infrastructure.Constants;
using SettingsService.Events;

namespace RVSCockpit.ViewModels.LaunchRVS
{
    public class LaunchViewmodelDesign : LaunchRVSViewmodel
    {
        public LaunchViewmodelDesign()
        {
            settings = new SettingsManager();
            var reg = new MockRegistry(InstallationTypeEnum.Sbay);
            registry = new RegistryService(reg);
            // The {0:d} placeholders use the current culture's short date format, and every date
            // is relative to today so the sample stays current.
            RvsVersionString = String.Format("V6.7.8 vom {0:d}, Datenbank erstellt am {1:d}, letzte Änderung am {2:d}",
                DateTime.Today.AddMonths(-2).AddDays(-5),DateTime.Today.AddMonths(-1), DateTime.Today);
            RvsCockpitVersion = String.Format("V0.1.0 vom {0:d}", DateTime.Today.AddMonths(-3).AddDays(5));
            // Fill RVSInstanceList with some data
            FillDemoData();
            // Index 1 is the demo Sbay entry already flagged IsCurrentOwner, and copying its guid
            // into settings keeps settings and the selected owner in agreement. This needs
            // FillDemoData to have added at least two entries first.
            CurrentOwner = RVSInstanceList[1];
            settings.CurrentDbOwnerGuid = CurrentOwner.InstanceGuid;
            settings.ExportTimestamp = DateTime.Now;
        }

        protected void FillDemoData()
        {
            RVSInstanceList = new ObservableCollection<RVSInstanceViewmodel>();
            RVSInstanceList.Add(new RVSInstanceViewmodel() { InstallationType = LogServices.InstallationTypeEnum.ServerRR, Created = DateTime.Now, InstanceGuid = Guid.NewGuid(), Rittername = "Burckhardia", SystemName = "123" });
            RVSInstanceList.Add(new RVSInstanceViewmodel() { InstallationType = LogServices.InstallationTypeEnum.Sbay, Created = DateTime.Now, InstanceGuid = Guid.NewGuid(), Rittername = "Rt Tastaturschreck", SystemName = "Elvis", IsCurrentOwner=true, LastExportToTimestamp = DateTime.Now });
            RVSInstanceList.Add(new RVSInstanceViewmodel() { InstallationType = LogServices.InstallationTypeEnum.Sbay, Created = DateTime.Now, InstanceGuid = Guid.NewGuid(), Rittername = "Rt Ovomaltine", SystemName = "Schokopudding" });
        }
    }
}
