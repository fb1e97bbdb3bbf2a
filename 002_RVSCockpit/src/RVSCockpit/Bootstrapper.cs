/*
 * Drives application startup on Prism's Unity bootstrapper. Run hands control to the base
 * sequence: the logger and module catalog come first, then ConfigureContainer, the shell, the
 * modules, and finally OnInitialized, which calls InitialiseRvsCockpit. ConfigureContainer keeps
 * the region manager in a field, and InitialiseRvsCockpit fills the settings field, so both must
 * run before any navigation or download here. InitialiseRvsCockpit logs folder and file checks,
 * downloads cockpit and database update information, and picks the first screen. A missing
 * instance in the settings opens an installation dialog; otherwise, when startup checks are
 * enabled, a pending cockpit update wins over a database update.
 */
namespace RVSCockpit
{
	using CommonServiceLocator;
	using Infrastructure;
	using Infrastructure.DialogServices;
	using Infrastructure.Events;
	using Infrastructure.FileServices;
	using LogServices;
    using Microsoft.SqlServer.Server;
    using Microsoft.Win32;
    using Models.CockpitVersion;
	using Models.ReychsDescriptor;
	using Models.RVS15Version;
	using Prism.Events;
	using Prism.Logging;
	using Prism.Modularity;
	using Prism.Regions;
	using Prism.Unity;
	using RVSCockpit.DAL.Services;
	using RVSCockpit.DAL.WebServices;
	using RVSCockpit.ViewModels.Settings;
	using RVSCockpit.Views;
	using SettingsService;
	using SettingsService.Interfaces;
	using System;
	using System.Collections.Specialized;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Text;
	using System.Windows;
	using Unity;
	using Unity.Interception;
	using Unity.Interception.ContainerIntegration;
	using Unity.Interception.Interceptors.InstanceInterceptors.InterfaceInterception;
	using Unity.Lifetime;
	using Environment = System.Environment;

	public class Bootstrapper : UnityBootstrapper
	{
	    /// <summary>
	    /// Injected through the constructor together with the registry service and registered in
	    /// the container in ConfigureContainer, so other classes receive the same log.
	    /// </summary>
	    private ILogService log;
		private ISettingsManager settings;
	    private IRegistryService registryService;
		
		/// <summary>
		/// Version Info frm Upgrade Webserver
		/// </summary>
		private VersionInfo versionInfo;

		/// <summary>
		/// Both filled during InitialiseRvsCockpit; rvsVersion stays null when rvsupdate.csv is
		/// absent.
		/// </summary>
		private DbUpdateInfo dbInfo;
		private RvsVersion rvsVersion;
	    /// <summary>
	    /// Resolved in ConfigureContainer and used for every RequestNavigate in this class.
	    /// </summary>
	    private IRegionManager rmgr;

		public Bootstrapper(ILogService _log, IRegistryService _reg)
	    {
	        log = _log;
	        registryService = _reg;
	    }

	    /// <summary>
	    /// Runs at the end of the base Run sequence, so an exception from initialisation reaches
	    /// the catch in Run.
	    /// </summary>
	    protected override void OnInitialized()
	    {
				log.Information(LogItem.Create("Initialise Cockpit"));
				InitialiseRvsCockpit();
				log.Information(LogItem.Create("Cockpit init done"));
        }

	    private void Regions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
	    {
			log.Information(LogItem.Create("Regions changed"));
	    }

	    /// <summary>
	    /// Logs any startup failure and rethrows it unchanged, so the caller still sees the
	    /// original exception.
	    /// </summary>
	    public override void Run(bool runWithDefaultConfiguration)
	    {
		    log.Debug(LogItem.Create($"startup sequence {nameof(runWithDefaultConfiguration)}={runWithDefaultConfiguration}"));
			try
			{
				base.Run(runWithDefaultConfiguration);
		    }
			catch (Exception e)
			{
				log.Error(e,LogItem.Create("Bootstrapper"));
				throw;
			}
	    }

	    protected void InitialiseRvsCockpit()
	    {
			settings = Container.Resolve<ISettingsManager>();
			// Element 0 is the program path, so only the first real argument is used, as the
			// update source; any further arguments are ignored.
			string[] commandLineArgs = Environment.GetCommandLineArgs();
		    log.Information(LogItem.Create("Commandline: <" + String.Join(",", commandLineArgs) + ">"));
		    if (commandLineArgs.Length > 1)
		    {
			    settings.SetUpdateSource(commandLineArgs[1]);
		    }

		    IEventAggregator ev = Container.Resolve<IEventAggregator>();
		    IDialogService dlgService = Container.Resolve<IDialogService>();

		    log.Information(LogItem.Create("{@RegistryService}", registryService));
		    log.Information(LogItem.Create("{@SettingsManager}", settings));


		    // Simplistic check for write access to 'rvs' folder. Better use check of SqlServer
		    if (!HasWriteAccessToFolder(registryService.RVSPath))
		    {
			    log.Error(LogItem.Create("No write access to " + registryService.RVSPath));
		    }
		    else
		    {
			    log.Information(LogItem.Create("Write access granted to " + registryService.RVSPath));
		    }


			// check for membership of dboOWner? this check is for devlopment purpose
			CheckFileExistance("rvs.fmpur");


		    // rvsupdate.csv is parsed once more here, after CheckFileExistance has already parsed
		    // it for logging.
		    if (CheckFileExistance("rvsupdate.csv"))
		    {
			    rvsVersion =  RvsVersion.ReadFromCsv(registryService.RVSPath);
		    }


		    // Runs after settings is resolved, because the cockpit download reads UpgradeBaseUri
		    // from it. The database download has no try block, so its exceptions end startup
		    // through Run.
		    DownloadVersionInfo();
		    dbInfo = DownloadRvsUpdateInfo();

		    // Always navigate to Updatesection
		    rmgr.RequestNavigate("SettingsSubTabRegion", new Uri(nameof(DbUpdateView), UriKind.Relative));
			// and the main content to LaunchRVS
			rmgr.RequestNavigate("MainContentRegion", new Uri(nameof(LaunchRVSView), UriKind.Relative));

			// Initialisiere neuen Client
		    if (settings.Reych.MyInstance == null)
		    {
			    log.Information(LogItem.Create("***** Erstinstallation - Erfassung ReychsNummer und Name *****"));

			    dlgService.ShowPopup<InstallTypePopupNotification, InstallTypePopupConfirmation>("InstallTypePopUpView",
					    new InstallTypePopupNotification()
					    {
						    Arg = new InstallTypePopupArg()
						    {
							    InstallType = registryService.InstallationType
						    }
					    },
				    (cb) =>
				    {
					    // Cancelling the dialog ends the application with exit code 1 before
					    // anything is saved.
					    if (!cb.Confirmed)
					    {
						    Application.Current.Shutdown(1);
						    return;
					    }

					    // Only a server installation stores the name, number and GUID and
					    // becomes the database owner, all with the GUID the dialog produced.
					    if (registryService.InstallationType == InstallationTypeEnum.Server)
					    {
						    // We need data here
						    settings.Reych.Reychsname = cb.Arg.ReychsName;
						    settings.Reych.Reychsnummer = cb.Arg.Reychsnummer;
						    settings.Reych.ReychsGuid = cb.MyNewGuid;
						    settings.CurrentDbOwnerGuid = cb.MyNewGuid;
						    // instancename and rittername are already set in dialog

					    }

					    // Client name is unknown yet
					    RVSInstance rvsi = new RVSInstance(cb.MyNewGuid, registryService.InstallationType, cb.Arg.SystemName, cb.Arg.Rittername);
					    // Saving before navigation means a later start sees MyInstance set and
					    // skips this dialog.
					    settings.Reych.MyInstance = rvsi;
					    settings.Save();

					    NavigateToDbUpdate(rmgr);
				    });
		    }
		    else
		    {
			    // Cockpit Update?
			    if (settings.CheckForUpdateAtStartup)
			    {
				    // Every file directly inside the download folder is deleted, so each start
				    // begins with an empty download area; subfolders are not touched.
				    FileService.CreateDirectoryIfNotExists(settings.RvsCockpitDownloadPath);
				    // clean up the directory RvsCockpitDownloadPath
				    Directory.GetFiles(settings.RvsCockpitDownloadPath).ToList().ForEach(f => { File.Delete(f); });

				    // Any of the three update statuses shows the cockpit update screen and
				    // returns, so the database check waits for a later start. ERROR_DATA_MISSING
				    // and unknown statuses fall through to the database check.
				    var updateRequired = CockpitUpdateInfo.GetInstallationStatus(versionInfo);
				    switch (updateRequired)
				    {
					    case CockpitUpdateInfo.InstallationStatus.OPTIONAL:
					    case CockpitUpdateInfo.InstallationStatus.FEATURE:
					    case CockpitUpdateInfo.InstallationStatus.MANDATORY:
						    NavigateToCockpitUpdate(rmgr);
						    return;
					    case CockpitUpdateInfo.InstallationStatus.ERROR_DATA_MISSING:
						    break;
					    default:
						    break;
				    }

				    // DB Update? Permitted only for DBOwner
				    if (registryService.InstallationType == InstallationTypeEnum.Server)
				    {
					    TakeAction(dbInfo, rmgr, ev);
				    }
			    }
		    }
	    }

		private void NavigateToAppSettings(IRegionManager rmgr)
	    {
			log.Information(LogItem.Create("Navigate to AppSettingsView"));
		    rmgr.RequestNavigate("MainContentRegion", new Uri("SettingsView",UriKind.Relative));
		    rmgr.RequestNavigate("SettingsSubTabRegion", new Uri(nameof(AppSettingsView),UriKind.Relative));
	    }

		private void NavigateToDbUpdate(IRegionManager rmgr)
	    {
		    log.Information(LogItem.Create("Navigate to DbUpdateView"));
			rmgr.RequestNavigate("MainContentRegion", new Uri("SettingsView", UriKind.Relative));
			rmgr.RequestNavigate("SettingsSubTabRegion", new Uri(nameof(DbUpdateView), UriKind.Relative));
		}

		private void NavigateToCockpitUpdate(IRegionManager rmgr)
	    {
		    log.Information(LogItem.Create("Navigate to CockpitUpdateView"));
		    rmgr.RequestNavigate("MainContentRegion", new Uri("SettingsView", UriKind.Relative));
		    rmgr.RequestNavigate("SettingsSubTabRegion", new Uri(nameof(UpdateCockpitView), UriKind.Relative));
		}

		/// <summary>
		/// The message area is cleared first, so a warning from an earlier run does not remain when
		/// the ownership check passes.
		/// </summary>
		private void TakeAction(DbUpdateInfo dbInfo, IRegionManager rmgr, IEventAggregator ev)
	    {
		    // Clear previous messages
		    ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.None, ""));

		    // Decline if we are not db owner
		    if (!settings.DoIHaveDbOwnership())
		    {
			    ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.Warning, "Die RVS Datenbanken wurden weitergeben. Aktualisierung nicht möglich."));
			    return;
		    }

			// Initialisation and the three major updates always open the database update screen. A
			// minor update opens it unless the remote strategy is PreventGeneralUpdate, and any
			// other value leaves the launch screen in place.
			switch (dbInfo.RequiredAction)
		    {
			    case DbUpdateInfo.DbUpdateActionEnum.INITIALISE:
				    NavigateToDbUpdate(rmgr);
				    break;
			    case DbUpdateInfo.DbUpdateActionEnum.MAJOR_UPDATE_1:
				    NavigateToDbUpdate(rmgr);
				    break;
			    case DbUpdateInfo.DbUpdateActionEnum.MAJOR_UPDATE_2:
				    NavigateToDbUpdate(rmgr);
				    break;
			    case DbUpdateInfo.DbUpdateActionEnum.MAJOR_UPDATE_3:
				    NavigateToDbUpdate(rmgr);
				    break;
			    case DbUpdateInfo.DbUpdateActionEnum.MINOR_UPDATE:
				    if (dbInfo.RemoteVersion.RvsUpdateStrategy == RvsUpdate.UpdateStrategy.PreventGeneralUpdate)
					    break;
				    NavigateToDbUpdate(rmgr);
				    break;
			    default:
				    break;
		    }
	    }

	    /// <summary>
	    /// Builds the path inside the RVS folder and returns only whether the file exists. For
	    /// rvsupdate.csv it also parses the file twice, as version and as update data, whether it
	    /// exists or not, only to log the contents.
	    /// </summary>
	    private bool CheckFileExistance(string fn)
	    {
		    var fullPath = Path.Combine(registryService.RVSPath, fn);
		    var exist = FileService.Exists(fullPath);

		    log.Information(LogItem.Create($"{fullPath}: vorhanden={exist}"));


		    if (fn == "rvsupdate.csv")
		    {
			    RvsVersion rv = RvsVersion.ReadFromCsv(registryService.RVSPath);
			    log.Information(LogItem.Create("{@RvsVersion}", rv));
			}

		    if (fn == "rvsupdate.csv")
		    {
			    RvsUpdate ru = RvsUpdate.ReadFromCsv(registryService.RVSPath);
			    log.Information(LogItem.Create("{@RvsUpdate}", ru));
		    }

		    return exist;
	    }

		protected override void InitializeShell()
		{
			// Invoke Show, which sets the MainWindow property.
			Application.Current.MainWindow.Show();
		}

		/// <summary>
		/// Resolving through the container lets Unity inject the shell's dependencies. MainWindow
		/// is set here because InitializeShell shows whatever window that property holds.
		/// </summary>
		protected override DependencyObject CreateShell()
		{
			log.Debug(LogItem.Create("About to create Shell"));
			Shell shell = Container.Resolve<Shell>();
			Application.Current.MainWindow = shell;
			log.Debug(LogItem.Create("Shell created"));
			return shell;
		}

		/// <summary>
		/// Runs after CreateModuleCatalog and replaces its catalog, so only these three modules are
		/// loaded.
		/// </summary>
		protected override void ConfigureModuleCatalog()
		{
			log.Information(LogItem.Create("at Entry"));
			ModuleCatalog catalog = new ModuleCatalog();

			catalog.AddModule(typeof(InfrastructureModule));
			catalog.AddModule(typeof(ViewModelsModule));
			catalog.AddModule(typeof(ViewsModule));

			// Log the output of the Catalog
			foreach (IModuleInfo entry in catalog.Modules)
			{
				StringBuilder sb = new StringBuilder();
				foreach (var c in entry.DependsOn)
				{
					sb.Append(c).Append(";");
				}

				// Trims the trailing separator: dependencies A and B build "A;B;" and log as
				// "A;B". No dependencies log as an empty string.
				var dep = sb.Length <= 1 ? "" : sb.Remove(sb.Length - 1, 1).ToString();

				this.log.Verbose(LogItem.Create("Catalog Entry: " + entry.ModuleType +
												", Depends on " + dep));
			}



			ModuleCatalog = catalog;
	        log.Debug(LogItem.Create("Exit"));
		}

		/// <summary>
		/// Its result is overwritten in ConfigureModuleCatalog.
		/// </summary>
		protected override IModuleCatalog CreateModuleCatalog()
		{
			return new ConfigurationModuleCatalog();
		}

		protected override void InitializeModules()
		{
			log.Debug(LogItem.Create("Entry"));
			base.InitializeModules();
			log.Debug(LogItem.Create("Exit"));
		}

		/// <summary>
		/// CodeBase is a file URI with escaped characters, so the path is unescaped (for example
		/// %20 becomes a space) before the file name is removed.
		/// </summary>
		public static string AssemblyDirectory
		{
			get
			{
				UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
				return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
			}
		}


		/// <summary>
		/// The injected log object must also implement ILoggerFacade, otherwise this cast throws at
		/// the very start of Run.
		/// </summary>
		protected override ILoggerFacade CreateLogger()
		{
			return (ILoggerFacade)log;
		}


		protected override void ConfigureContainer()
		{
			this.log.Debug(LogItem.Create("******> Config starts"));
			// Interception must be added before the registrations below that use
			// InterfaceInterceptor.
			Container.AddNewExtension<Interception>();

			// new approach (RegisterInstance must be first instantiation)
			Container.RegisterInstance<IRegistryService>(registryService);
			Container.RegisterInstance<ILogService>(log);

			// The base registers Prism's default services; the registrations that follow make
			// these five singletons in this container.
			base.ConfigureContainer();
			// **************************************************
			Container.RegisterType(typeof(IServiceLocator),
				typeof(UnityServiceLocatorAdapter),
				new ContainerControlledLifetimeManager());
			Container.RegisterType(typeof(IModuleInitializer),
				typeof(ModuleInitializer),
				new ContainerControlledLifetimeManager());
			Container.RegisterType(typeof(IModuleManager),
				typeof(ModuleManager),
				new ContainerControlledLifetimeManager());
			Container.RegisterType(typeof(IEventAggregator),
				typeof(EventAggregator),
				new ContainerControlledLifetimeManager());
			Container.RegisterType(typeof(Prism.Regions.IRegionManager),
				typeof(RegionManager),
				new ContainerControlledLifetimeManager());

			// Resolved after the singleton registration, so this is the same region manager the
			// views and regions use.
			rmgr = Container.Resolve<IRegionManager>();
			rmgr.Regions.CollectionChanged += Regions_CollectionChanged;

			// Static service-locator lookups from anywhere in the application now resolve through
			// this container.
			ServiceLocator.SetLocatorProvider(() => this.Container.Resolve<IServiceLocator>());
			// Init the module
			this.Container.Resolve<InfrastructureModule>().Initialize();
			// **************************************************

			// Create first a settings instance with default values
			Container.RegisterType<ISettingsManager, SettingsManager>(
				new ContainerControlledLifetimeManager(),
					new Interceptor<InterfaceInterceptor>(),
					new InterceptionBehavior<LogInterceptor>()
			);

			// This first instance is what the container hands out; DownloadVersionInfo later
			// assigns a different object to the field.
			versionInfo = new VersionInfo();
			Container.RegisterInstance(versionInfo, new ContainerControlledLifetimeManager());

			// Registered without a lifetime manager, so each resolve creates a new instance. Each
			// is wrapped with LogInterceptor on its interface.
			Container.RegisterType<IRestartableFileDownloadAsync, RestartableFileDownloadAsync>(
					new Interceptor<InterfaceInterceptor>(),
					new InterceptionBehavior<LogInterceptor>()
				);

			Container.RegisterType<IDownloadRvs<VersionInfo>, DownloadRvsCockpit>(
					new Interceptor<InterfaceInterceptor>(),
					new InterceptionBehavior<LogInterceptor>()
				);

			Container.RegisterType<IDownloadRvs<DbUpdateInfo>, DownloadRvs15Update>(
					new Interceptor<InterfaceInterceptor>(),
					new InterceptionBehavior<LogInterceptor>()
				);

			Container.RegisterType<IDownloadFileSync, DownloadFileSync>(
					new Interceptor<InterfaceInterceptor>(),
					new InterceptionBehavior<LogInterceptor>()
				);


			Container.RegisterType<IUnZipWrapper, UnZipWrapper>(
					new Interceptor<InterfaceInterceptor>(),
					new InterceptionBehavior<LogInterceptor>()
				);
			log.Debug(LogItem.Create("Register with Unity"));
			// Logs each registration so that startup logs record how the container was set up.
			foreach (var entry in this.Container.Registrations)
			{
				this.log.Debug(LogItem.Create($"Name={entry.Name}, Type={entry.RegisteredType.Name}, Fullname={entry.RegisteredType.FullName}"));
			}
			this.log.Debug(LogItem.Create("******> Config exit"));
		}


		/// <summary>
		/// Result is a DbUpdateInfo
		/// </summary>
		/// <returns></returns>
		private DbUpdateInfo DownloadRvsUpdateInfo()
		{
			return DbUpdateInfoServices.GetUpdateInfo();
		}

		private void DownloadVersionInfo()
	    {
		    try
		    {
			    // On failure the exception is logged together with the status and message held by
			    // versionInfo at that moment, and startup continues.
			    versionInfo = CockpitUpdateInfo.GetUpdateInfo(registryService.InstallationType, settings.UpgradeBaseUri);
		    }
		    catch (Exception e)
		    {
				log.Error(e,LogItem.Create($"Error downloading VersionInfo:\n" + versionInfo.StatusCode.ToString() + ":" + versionInfo.Message));
		    }

			log.Information(LogItem.Create("{@VersionInfo}", versionInfo));
		}



		/// <summary>
		/// This check for folder write access. If we use another database than the internal one, the check fails! 
		///
		/// Better check for the required database and the rights on the database.
		/// </summary>
		/// <param name="folderPath"></param>
		/// <returns></returns>
		private bool HasWriteAccessToFolder(string folderPath)
		{
			bool result = false;
			try
			{
				// Attempt to get a list of security permissions from the folder. 
				// This will raise an exception if the path is read only or do not have access to view the permissions. 
				Directory.GetAccessControl(folderPath);
				result = true;
			}
			catch (UnauthorizedAccessException)
			{
                result = false;
			}

		    log?.Information(LogItem.Create($"Access to {folderPath} = {result}"));
			return result;
		}
	}
}
