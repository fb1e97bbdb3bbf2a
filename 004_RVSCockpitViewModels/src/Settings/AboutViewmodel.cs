/*
 * Backs the About tab. It holds the product name, a fixed list of credited components, and version
 * data fetched through CockpitUpdateInfo.GetUpdateInfo with the installation type from the
 * registry service and the upgrade base URI from settings. The fetch runs once in the injecting
 * constructor and again each time Prism sets IsActive to true. Productversion turns the fetched
 * data into display text on every read. AboutDesignVM fills the same properties with fixed values
 * and uses none of the injected services.
 */
using LogServices;
using Infrastructure;
using SettingsService.Interfaces;
using System;
using System.Collections.Generic;
using RVSCockpit.Models.CockpitVersion;
using RVSCockpit.DAL;
using RVSCockpit.DAL.WebServices;
using Prism;

namespace RVSCockpit.ViewModels.Settings
{
    /// <summary>
    /// Implements IActiveAware so that Prism reports when this tab becomes the active view, which
    /// is what triggers the version refresh.
    /// </summary>
    public class AboutViewmodel : TabBaseViewmodel, IActiveAware
    {
        internal const string TabHeaderAbout = "Über RVS-Cockpit";
        /// <summary>
        /// Per-instance list whose first entry describes the application itself and whose other
        /// entries describe the libraries it uses. It is protected so the design-time subclass can
        /// assign it to Contributions.
        /// </summary>
        protected List<Contribution> contributions = new List<Contribution>
        {
            new Contribution
            {
                ProductName = "RVS-Cockpit",
                Description = "Verwaltung für die RVS17 Datenbanken",
                Authors ="Zennelia & Partner Consulting OG (Musterweg 1, 1000 Musterstadt)",
                LicenseLink=new Uri("http://www.zennelia.example")
            },
            new Contribution
            {
                // https://commonservicelocator.codeplex.com/license
                ProductName="CommonServiceLocator",
                Authors="Microsoft",
                Description="Provides a shared Interface for service location",
                LicenseLink = new Uri("http://commonservicelocator.codeplex.com/license")
            },
            new Contribution
            {
                ProductName="EnterpriseLibrary",
                Authors="Microsoft",
                Description="Framework of Enterprise Level Application Building Blocks",
                LicenseLink = new Uri("https://opensource.org/licenses/ms-pl")
            },
            new Contribution
            {
                ProductName = "Infralution.Localization.Wpf",
                Authors = "Infralution",
                Description = "Localisation for WPF Projects made easy",
                LicenseLink = new Uri("https://github.com/SeriousM/WPFLocalizationExtension/blob/master/LICENSE")
            },
            new Contribution
            {
                ProductName="Prism",
                Authors="Brian Lagunas, Brian Noyes",
                Description="Impementation of Design Patterns to write mainainable XAML Applications, following MVVM Pattern",
                LicenseLink = new Uri("https://github.com/PrismLibrary/Prism/blob/master/LICENSE")
            },
            new Contribution
            {
                ProductName ="Serilog",
                Description="Simple .NET logging wit fully structures events",
                Authors="Serilog Contributors",
                LicenseLink = new Uri("http://www.apache.org/licenses/LICENSE-2.0")
            },
            new Contribution
            {
                ProductName = "Unity",
                Authors = "Microsoft",
                Description = "Lightweight extensible dependency injection container",
                LicenseLink = new Uri("https://opensource.org/licenses/Apache-2.0")
            },
            new Contribution
            {
                ProductName="WixSharp",
                Authors="Oleg Shilo",
                Description="Wix# is a framework for building complex MSI or WIX based installers using C# syntax",
                LicenseLink=new Uri("https://wixsharp.codeplex.com/license")
            },
            new Contribution
            {
                ProductName="WPFSpark.NET.4.5.1",
                Authors="Ratish Philip",
                Description="Library of rich user controls for WPF",
                LicenseLink=new Uri("https://opensource.org/licenses/MIT")
            }
        };

        private LogServices.ILogService log;
        private LogServices.IRegistryService registry;
        private ISettingsManager settings;

        private string productName;

        /// <summary>
        /// Version Information
        /// </summary>
        private VersionInfo versionInfo;

        /// <summary>
        /// Backing field for Contributions; both constructors leave it pointing at the same list
        /// object as contributions.
        /// </summary>
        private List<Contribution> contrib;

        /// <summary>
        /// Sets only the list and the name and leaves the services null; AboutDesignVM runs through
        /// this path, and the injecting constructor chains to it first.
        /// </summary>
        public AboutViewmodel() : base()
        {
            contrib = contributions;
            productName = "RVS-Cockpit";
        }

        public AboutViewmodel(IRegistryService _reg, ILogService _log, ISettingsManager _settings) : this()
        {
            this.Header = TabHeaderAbout;
            registry = _reg;
            log = _log;
            settings = _settings;
            // Requires non-null registry and settings services, since both are dereferenced here
            // to fill VersionInfo for the first time.
            VersionInfo = CockpitUpdateInfo.GetUpdateInfo(registry.InstallationType, settings.UpgradeBaseUri);
        }

        /// <summary>
        /// Product Name of the application
        /// </summary>
        public string ProductName
        {
            get { return productName; }
            set { SetProperty(ref productName, value); }
        }

        /// <summary>
        /// Contains Product Version 
        /// </summary>
        public VersionInfo VersionInfo
        {
            get { return versionInfo; }
            set { SetProperty(ref versionInfo, value); RaisePropertyChanged(nameof(Productversion)); }
        }

        /// <summary>
        /// Product Version for the Ui
        /// </summary>
        public string Productversion
        {
            get
            {
                string uiProductVersion = "";
                // Without a product version the placeholder 0.0.0 is shown, whatever the
                // StatusCode says.
                if (VersionInfo.ProductVersion == null)
                {
                    return "0.0.0";
                }

                switch (VersionInfo.StatusCode)
                {
                    case VersionInfo.VersionInfoStatus.Ok:
                        {
                            // Keeps only the part before the word Branch and strips trailing dots:
                            // for example, 1.0.0.Branch.main splits into 1.0.0. and .main, and the
                            // first piece trims to 1.0.0. A version without Branch comes back
                            // whole, minus trailing dots.
                            uiProductVersion = versionInfo.ProductVersion.Split(new string[] { "Branch" }, StringSplitOptions.RemoveEmptyEntries)[0].TrimEnd('.');
                            break;
                        }
                    // The German text tells the user that the version query failed because there
                    // is no internet connection.
                    case VersionInfo.VersionInfoStatus.NoInternet:
                        {
                            uiProductVersion = "Versionsabfrage nicht möglich. Keine Internetverbindung.";
                            break;
                        }
                    // Any other status shows a generic German message saying the query failed.
                    default:
                        {
                            uiProductVersion = "Versionsabfrage nicht möglich. Fehler bei der Abfrage.";
                            break;
                        }
                }

                return uiProductVersion;
            }
        }

        /// <summary>
        /// List of Authors which have Contributed on packages used by RVS Cockapit
        /// </summary>
        public List<Contribution> Contributions
        {
            get { return contrib; }
            set { SetProperty(ref contrib, value); }
        }

        private bool _IsActive;


        /// <summary>
        /// Initialised with an empty delegate so it can be invoked without a null check.
        /// </summary>
        public event EventHandler IsActiveChanged = delegate { };

        public bool IsActive
        {
            get { return _IsActive; }
            set
            {
                if (SetProperty(ref _IsActive, value))
                    IsActiveChanged(this, EventArgs.Empty);
                log.Information(LogItem.Create($"Activ={value}"));
                // Only activation refetches, so each time the tab is shown the version reflects a
                // fresh query, while deactivation keeps the last VersionInfo.
                if (_IsActive)
                {
                    VersionInfo = CockpitUpdateInfo.GetUpdateInfo(registry.InstallationType, settings.UpgradeBaseUri);
                }
            }
        }
    }

    /// <summary>
    /// Design-time data source that sets the header, a sample version and the shared list without
    /// touching any service.
    /// </summary>
    public class AboutDesignVM : AboutViewmodel
    {
        public AboutDesignVM()
        {
            Header = TabHeaderAbout;
            // The sample contains Branch, so the Ok path of Productversion has something to cut;
            // StatusCode keeps whatever default VersionInfo gives it.
            VersionInfo = new VersionInfo() { ProductVersion = "0.6.0-beta.1+0.Branch.release/0.6.0.Sha.1a941e671e5a171e1171b8644f33acb09da52e28" };
            ProductName = "RVS-Cockpit";
            Contributions = contributions;
        }
    }
}
