/*
 * Design-time subclass of DbUpdateViewmodel that fills the bound properties with fixed sample data
 * instead of querying services: a running download with preset progress texts, an installed
 * version 1.2.3 against a remote version 1.3.3, internet marked available, a delta download
 * strategy with an import action, every button visible and an alert message long enough to span
 * more than one line.
 */
using Infrastructure.Events;
using LogServices;
using Prism.Events;
using RVSCockpit.DAL.WebServices;
using RVSCockpit.Models.RVS15Version;
using RVSCockpit.ViewModels.Services;
using SettingsService.Interfaces;
using System;
using static RVSCockpit.Models.RVS15Version.DbUpdateInfo;

namespace RVSCockpit.ViewModels.Settings
{
    public class DbUpdateViewmodelDesign : DbUpdateViewmodel
    {
        public DbUpdateViewmodelDesign() : base()
        {
            DownloadVm = new DownloadViewModel()
            {
                IsProgressVisible = true,
                Prozent = "25,15%",
                RemainingTime = "ca. 14,34 Sec",
                Speed = "14,5MB/Sec",
                IsIndeterminate = true,
            };

            // Dates are relative to the current day, so the sample always shows an update five
            // days back and extracts four and three days back.
            var instVers = new RvsVersion()
            {
                Major = "1",
                Minor = "2",
                Build = "3",
                LastRvsUpdateDate = DateTime.Today.AddDays(-5),
                LastGesamtAuszug = DateTime.Now.AddDays(-4),
                LastDeltaAuszug = DateTime.Now.AddDays(-3),
            };

            // The remote entry is dated today and raises Minor from 2 to 3, so it reads as newer
            // than the installed one.
            var remote = new RvsUpdate()
            {
                Major = "1",
                Minor = "3",
                Build = "3",
                LastRvsUpdateDate = DateTime.Today,
                LastRvsDatenUpdateDate = DateTime.Today,
            };
            remote.SetRvsUpdate(instVers);

            InternetAvailable = InternetAvailableEnum.Yes;

            DbInfo = new DbUpdateInfo()
            {
                DownloadStrategy = DbDownloadStrategyEnum.DeltatauschMitAuszug,
                RequiredAction = DbUpdateActionEnum.ImportBlock,
                InstalledVersion = instVers,
                RemoteVersion = remote,
            };
            ButtonVisibility = ButtonVisibilityEnum.AlleSichtbar;
            Message = new SetMessageEventArgs(InfoTypes.Alert, "Der text steht hier auch in zweoi Zeile, weil er ein wirklich überlangen test isch den musst mal erst ansehen");
        }
    }
}
