/*
 * Presents the installation's identity, administrator and last backup by reading them from a
 * shared settings manager on each property get, and writes the startup update-check flag back into
 * it. The constructor stores the injected services, creates the commands and subscribes to the
 * settings-updated event. That event swaps in a new settings instance and re-raises every change
 * notification. Saving, the update popup and navigation to the update page run through commands.
 */
using Infrastructure.DialogServices;
using LogServices;
using Prism;
using Prism.Events;
using Prism.Regions;
using RVSCockpit.DAL.WebServices;
using RVSCockpit.ViewModels.Properties;
using SettingsService;
using SettingsService.Events;
using SettingsService.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;

namespace RVSCockpit.ViewModels.Settings
{

    public class AppSettingsViewmodel : TabBaseViewmodel, IActiveAware
    {
        #region Feldvariablen
        /// <summary>
        /// Protected so the design subclass can fill it; every display property dereferences it, so
        /// it must be set before binding.
        /// </summary>
        protected ISettingsManager settings;
        private ILogService log;
        private IEventAggregator events;
        private IDialogService dlg;
        private bool _Check4UpdateAtStartup;
        private bool _IsActive;

        #endregion

        #region Events

        public event EventHandler IsActiveChanged = delegate { };
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves the services and commands unset; the design subclass relies on it and assigns the
        /// settings itself.
        /// </summary>
        public AppSettingsViewmodel() { }
        public AppSettingsViewmodel(ILogService _log, ISettingsManager _setServ, IEventAggregator _events, IDialogService _dlg)
        {
            log = _log;
            settings = _setServ;
            events = _events;
            dlg = _dlg;
            Header = RVSCockpit.ViewModels.Properties.Resources.TabGeneralSettings;
            SetupCommands();
            var cultInfo = CultureInfo.CurrentUICulture;
            log.Debug(LogItem.Create("Current Culture: " + cultInfo.DisplayName));

            // The handler replaces the settings reference first, then notifies, so the bindings
            // read from the new instance.
            events.GetEvent<SettingsUpdatedEvent>().Subscribe((args) =>
            {
                settings = args.Settings;
                RaiseAll();
            });

        }

        #endregion

        /// <summary>
        /// The display properties have no backing fields, so the view only refreshes them through
        /// these notifications.
        /// </summary>
        internal void RaiseAll()
        {
            RaisePropertyChanged(nameof(MyGuid));
            RaisePropertyChanged(nameof(LastBackup));
            RaisePropertyChanged(nameof(Reychsname));
            RaisePropertyChanged(nameof(LastBackup));
            RaisePropertyChanged(nameof(LastBackupPath));
            RaisePropertyChanged(nameof(SystemAdmin));
            RaisePropertyChanged(nameof(Check4UpdateAtStartup));
        }

        /// <summary>
        /// komplettes Setup der Commands
        /// </summary>
        protected void SetupCommands()
        {
            // The predicate reads the network status on each query rather than once at creation.
            this.ShowUpdatePopupCommand = new RelayCommand(this.ShowUpdatePopupClick, () => NetworkStatus.IsAvailable);
            this.SaveCommand = new RelayCommand(this.SaveClick);
        }

        #region Properties

        public string Reychsname
        {
            // For example, name "Alpha" with number 7 gives "Alpha(7)".
            get { return string.Format("{0}({1})", settings.Reych.Reychsname, settings.Reych.Reychsnummer); }
        }

        public string SystemAdmin
        {
            get
            {
                // Gives "Rittername/SystemName", or an empty string while the installation has no
                // own instance.
                return settings.Reych.MyInstance != null ?
                    settings.Reych.MyInstance.Rittername + "/" +
                    settings.Reych.MyInstance.SystemName
                    : "";
            }
        }

        public string LastBackupPath
        {
            get { return settings.PathToBackup; }
        }

        public string MyGuid
        { get { return settings.Reych.MyInstance != null ? settings.Reych.MyInstance.InstanceGuid.ToString() : "-- Installation (noch) nicht initialisiert --"; } }

        /// <summary>
        /// Null when no backup has been recorded, so the view can show an empty value.
        /// </summary>
        public Nullable<DateTime> LastBackup
        { get { return settings.LastBackup != null ? settings.LastBackup.BackupTimeStamp : (Nullable<DateTime>)null; } }

        public bool Check4UpdateAtStartup
        {
            get
            {
                return settings.CheckForUpdateAtStartup;
            }
            set
            {
                // Copies the value into the settings, which the getter reads, then raises the change
                // notification; it is persisted only by the save command.
                _Check4UpdateAtStartup = value;
                settings.CheckForUpdateAtStartup = _Check4UpdateAtStartup;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// ladet die mitgelieferten Übersetzungen: Kulturname + verfügbare Sprache 
        /// </summary>
        /// <returns></returns>
        public IEnumerable<CultureInfo> GetAvailableCultures()
        {
            var result = new List<CultureInfo>();
            var disp = new List<string>();

            // Probes the resources of this assembly, one culture at a time.
            ResourceManager rm = new ResourceManager(typeof(RVSCockpit.ViewModels.Properties.Resources));

            CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);

            foreach (CultureInfo culture in cultures)
            {
                try
                {
                    // Skipped so only specific translations are listed.
                    if (culture.Equals(CultureInfo.InvariantCulture))
                        continue;

                    // With parent fallback off, a set is returned only for a culture that has its
                    // own resources.
                    var rs = rm.GetResourceSet(culture, true, false);
                    if (rs != null)
                    {
                        result.Add(culture);
                        disp.Add(culture.DisplayName);
                    }
                }
                catch (CultureNotFoundException)
                {
                    //NOP
                }
            }
            // Needs the log from the service constructor.
            log.Information(LogItem.Create("Available Languages: '{@languages}' ", disp));
            return result;
        }



        public RelayCommand ShowUpdatePopupCommand { get; private set; }
        private void ShowUpdatePopupClick()
        {
            // The dialog is picked by view name and titled with the localized check-for-updates
            // text.
            dlg.ShowPopup("UpdateRequiredView", new DialogNotification()
            {
                Title = Properties.Resources.TextCheck4Update
            });
        }


        public RelayCommand SaveCommand { get; private set; }
        public bool IsActive { get => _IsActive;
            set
            {
                if (SetProperty(ref _IsActive, value))
                    IsActiveChanged(this, EventArgs.Empty);
                // Re-queries the popup command's predicate whenever the tab's activation changes.
                this.ShowUpdatePopupCommand.RaiseCanExecuteChanged();
            }
        }



        private void SaveClick()
        {
            // Persists the current settings, including the startup update-check flag set above.
            settings.Save();
        }

        private RelayCommand _CmdGotoUpdate;
        public RelayCommand CmdGotoUpdate
        {
            // Created on first access and cached.
            get { return _CmdGotoUpdate ?? (_CmdGotoUpdate = new RelayCommand(ExecuteCmdGotoUpdate, CanExecuteCmdGotoUpdate)); }
        }


        private void ExecuteCmdGotoUpdate()
        {
            // The region manager is resolved from the global locator at run time; the settings
            // sub-tab region is navigated to the update view.
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IRegionManager>().RequestNavigate("SettingsSubTabRegion", "UpdateCockpitView");
        }

        private bool CanExecuteCmdGotoUpdate()
        {
            return true;
        }

        private Language GetLanguage(List<Language> langList)
        {
            // Matches by LCID against the current UI culture; with no match the first entry is
            // used, so an empty list throws.
            Language retVal = langList.FirstOrDefault(p => p.CultureInfo.LCID == CultureInfo.CurrentUICulture.LCID);
            return (retVal == null) ? langList[0] : retVal;
        }

        #endregion
    }
}
