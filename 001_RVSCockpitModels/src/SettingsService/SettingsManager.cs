/*
 * Keeps the settings in one XML file, settings.xml in the registry's BasePath, read when the
 * container creates the manager and written by Save, which then tells the screens through
 * SettingsUpdatedEvent. Paths of RVS's files follow the registry's folders. The update server is
 * ProductionServer, or TestServer when the start names the test source.
 */
using CommonServiceLocator;
using LogServices;
using Prism.Events;
using RVSCockpit.Models;
using RVSCockpit.Models.Backup;
using RVSCockpit.Models.ReychsStammdaten;
using SettingsService.Events;
using SettingsService.Interfaces;
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using XmlServices;

namespace SettingsService
{
    /// <summary>
    /// Production makes Server use ProductionServer, Test makes it use TestServer. DownloadSource
    /// is XmlIgnore, so every start begins at Production, the enum's default, until SetUpdateSource
    /// changes it.
    /// </summary>
    public enum DownloadSourceEnum
    {
        Production, Test
    }

    public class SettingsManager : XmlService, ISettingsManager
    {
        private readonly IRegistryService registry;

        /// <summary>Default settings, nothing read; for design views and the XML serializer.</summary>
        public SettingsManager() : this(new RegistryService(), false)
        {
        }

        public SettingsManager(IRegistryService registry) : this(registry, true)
        {
        }

        /// <summary>
        /// Only the container's constructor loads. The stored copy is deserialised from
        /// settings.xml, and each writable, non-XmlIgnore property is copied onto this instance.
        /// The registry field is not a property, so it stays the one passed in.
        /// </summary>
        private SettingsManager(IRegistryService registry, bool load)
        {
            this.registry = registry;
            if (load && File.Exists(SettingsFilename))
            {
                // Deserialisation builds the stored copy with the public parameterless
                // constructor. Elements missing from the file therefore keep that constructor's
                // defaults.
                SettingsManager stored = ToDocument<SettingsManager>(SettingsFilename);
                // Every new public settable property is saved and loaded automatically unless it
                // is marked XmlIgnore. The read-only path properties have CanWrite false and are
                // skipped.
                foreach (var p in GetType().GetProperties().Where(p => p.CanWrite && !p.IsDefined(typeof(XmlIgnoreAttribute), true)))
                    p.SetValue(this, p.GetValue(stored));
            }
        }

        public Reych Reych { get; set; } = new Reych();
        public BackupIdentifier LastBackup { get; set; }
        public Guid CurrentDbOwnerGuid { get; set; }
        public DateTime? ExportTimestamp { get; set; }
        public string PathToBackup { get; set; }
        public string PathToLastExport { get; set; }
        public bool CheckForUpdateAtStartup { get; set; } = true;
        public string ProductionServer { get; set; } = "https://update.zennelia.example";
        public string TestServer { get; set; } = "https://test.zennelia.example";

        [XmlIgnore] public DownloadSourceEnum DownloadSource { get; set; }
        [XmlIgnore] public string SettingsFilename => Path.Combine(registry.BasePath, "settings.xml");
        [XmlIgnore] public string RvsDbFullPath => Path.Combine(registry.RVSPath, ModelCommon.FnRvsDb);
        [XmlIgnore] public string RvsAltFullPath => Path.Combine(registry.RVSPath, ModelCommon.FnRvsAltDb);
        [XmlIgnore] public string RvsVersionFilename => Path.Combine(registry.RVSPath, ModelCommon.FnRvsVersionCsv);
        [XmlIgnore] public string RvsUpdateFilename => Path.Combine(registry.RVSPath, ModelCommon.FnRvsUpdateCsv);
        [XmlIgnore] public string AvsUnzipPath => Path.Combine(registry.BasePath, "avs");
        [XmlIgnore] public string AvsUpdateFn => Path.Combine(AvsUnzipPath, ModelCommon.FnAvsUpdateCsv);
        [XmlIgnore] public string RvsCockpitDownloadPath => Path.Combine(registry.BasePath, "download", "cockpit");
        [XmlIgnore] public string Rvs17DownloadPath => Path.Combine(registry.BasePath, "download", "rvs");
        /// <summary>
        /// Ends with a slash, while DownloadBaseUri does not. Callers append their parts to match.
        /// </summary>
        [XmlIgnore] public string UpgradeBaseUri => Server + "/cockpit/";
        [XmlIgnore] public string DownloadBaseUri => Server + "/rvs";

        private string Server => DownloadSource == DownloadSourceEnum.Test ? TestServer : ProductionServer;

        /// <summary>
        /// Returns false while MyInstance is null, even when CurrentDbOwnerGuid is Guid.Empty.
        /// Otherwise it is true only when the two GUIDs are equal.
        /// </summary>
        public bool DoIHaveDbOwnership() => Reych.MyInstance != null && Reych.MyInstance.InstanceGuid == CurrentDbOwnerGuid;

        /// <summary>A name of DownloadSourceEnum, in any case; another word leaves the source as it is.</summary>
        public void SetUpdateSource(string source)
        {
            // Ignores case, so "test" and "TEST" both select Test.
            if (Enum.TryParse(source, true, out DownloadSourceEnum result))
                DownloadSource = result;
        }

        /// <summary>
        /// Plain text replacement of every occurrence of ProductionServer. For example,
        /// ProductionServer + "/rvs/a.zip" becomes TestServer + "/rvs/a.zip". A null uri gives
        /// null.
        /// </summary>
        public string TranslateUriToTest(string uri) => uri?.Replace(ProductionServer, TestServer);

        public void Save()
        {
            // Creates BasePath first, so the first save into a fresh folder succeeds.
            Directory.CreateDirectory(registry.BasePath);
            Save(SettingsFilename);
            // Publishes only once a service locator exists, so the parameterless design-time
            // instance can save without a container. Subscribers receive this same instance.
            if (ServiceLocator.IsLocationProviderSet)
                ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<SettingsUpdatedEvent>().Publish(new SettingsUpdatedEventArgs(this));
        }
    }
}
