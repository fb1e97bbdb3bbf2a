/*
 * A design-time version of the general settings tab that fills its settings with fixed sample
 * data, so the view's bindings show values without the injected services.
 */
using RVSCockpit.ViewModels.Properties;
using System;

namespace RVSCockpit.ViewModels.Settings
{
    public class AppSettingsDesignVM : AppSettingsViewmodel
    {
        public AppSettingsDesignVM()
        {
            Header = RVSCockpit.ViewModels.Properties.Resources.TabGeneralSettings;
            // The base parameterless constructor sets no settings, so this must be assigned before
            // any bound property is read.
            settings = new SettingsService.SettingsManager();
            settings.Reych = new Models.ReychsStammdaten.Reych(new Guid("{EDB0B180-6A12-4232-AB01-B52AF6A7FFFA}"), 123, "Testreych", LogServices.InstallationTypeEnum.Testsystem, new Guid("{EDB0B180-6A12-4232-AB01-B52AF6A7FFFA}"), "DesignPC", "Rt Drawerl");
            settings.LastBackup = new Models.Backup.BackupIdentifier { BackupTimeStamp = DateTime.Now };
            settings.PathToBackup = "G:\\";
            // Raised after the sample values are set so the bindings re-read them.
            RaiseAll();
        }

    }
}
