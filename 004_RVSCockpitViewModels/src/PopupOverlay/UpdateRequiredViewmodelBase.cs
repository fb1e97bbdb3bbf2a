/*
 * Holds the version state shared by the update dialog and its design-time subclass. From that
 * state it derives whether an update is mandatory and which heading to show. The commands are
 * declared here but created by subclasses, and the Version setter needs DownloadCommand to exist
 * whenever a new value is assigned. The derived properties have no fields of their own; changing
 * Version raises their change notifications.
 */
using Infrastructure.Constants;
using Infrastructure.DialogServices;
using Infrastructure.Events;
using Infrastructure.FrameworkDialogs;
using LogServices;
using Prism.Events;
using Prism.Mvvm;
using RVSCockpit.Models.CockpitVersion;
using SettingsService.Interfaces;
using System;
using static RVSCockpit.Models.CockpitVersion.VersionInfo;

namespace RVSCockpit.ViewModels.PopupOverlay
{
    public class UpdateRequiredViewmodelBase : BindableBase
    {
        private bool _IsDownLoadEnabled;
        protected VersionInfo _version;

        public UpdateRequiredViewmodelBase()
        {
        }

        public string ImportanceText
        {
            get
            {
                // Mandatory gives the important-update heading. Every other importance, including
                // NoUpdateAvailable, gives the available-update heading.
                if (Importance == LocalizedEnumConverter.UpdateImportance.Mandatory)
                    return "Wichtige Aktualisierung";
                else
                {
                    return "Verfügbare Aktualisierung";
                }
            }
        }
        /// <summary>
        /// Returns Mandatory only when all of these hold: the installed version is non-empty, the
        /// status is OK, CurrentVersion is below NextVersion.NextVersion, and MustUpdate is true.
        /// Every other case is NoUpdateAvailable. Example: status OK with a newer next version but
        /// MustUpdate false gives NoUpdateAvailable. The getter dereferences Version, so Version
        /// must be set before this is read.
        /// </summary>
        public LocalizedEnumConverter.UpdateImportance Importance
        {
            get
            {
                if (string.IsNullOrEmpty(Version.InstalledVersion))
                    return LocalizedEnumConverter.UpdateImportance.NoUpdateAvailable;
                if (Version.StatusCode == VersionInfoStatus.OK)
                {
                    if (Version.CurrentVersion >= Version.NextVersion.NextVersion)
                        return LocalizedEnumConverter.UpdateImportance.NoUpdateAvailable;
                    if (Version.NextVersion.MustUpdate == false)
                        return LocalizedEnumConverter.UpdateImportance.NoUpdateAvailable;
                    return LocalizedEnumConverter.UpdateImportance.Mandatory;
                }
                return LocalizedEnumConverter.UpdateImportance.NoUpdateAvailable;
            }
        }


        #region Public Commands

        public RelayCommand CancelCommand { get; set; }
        public RelayCommand DownloadCommand { get; protected set; }
        public RelayCommand OKButtonCommand { get; protected set; }
        #endregion

        #region Public Observable Properties

        public bool IsDownLoadEnabled
        {
            get { return _IsDownLoadEnabled; }
            set { SetProperty(ref _IsDownLoadEnabled, value); }
        }

        public VersionInfo Version
        {
            get { return _version; }
            protected set
            {
                // SetProperty returns true only when the reference actually changed. Assigning the
                // same instance again raises no notifications and leaves Download's state
                // untouched.
                if (SetProperty(ref _version, value))
                {
                    RaisePropertyChanged("InstalledVersion");
                    RaisePropertyChanged("Importance");
                    RaisePropertyChanged("ImportanceText");
                    DownloadCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// The null-conditional returns null instead of throwing while no Version is set yet.
        /// </summary>
        public string InstalledVersion { get { return Version?.InstalledVersion; } }
        #endregion
    }
}
