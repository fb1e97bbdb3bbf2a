/*
 * Drives the cockpit's start page. It decides which of the live start, trial start, hand-over,
 * take-over and reset actions are enabled, starts rvs17.exe from the live or trial folder, and
 * runs the packed export and import of the databases through modal dialogs and progress workers.
 * The constructor subscribes to Prism events, builds the instance list and computes the first
 * enable flags, and OnNavigatedTo recomputes them whenever navigation lands here. A start goes
 * StartRVSClick, then StartRVS15Process, which shows a splash view, starts the process and closes
 * the splash from a background thread. When the process exits, RvsProcess_Exited rereads the
 * version files on the UI dispatcher. Ownership lives in settings.CurrentDbOwnerGuid; the export,
 * import and reset paths change and save it, and CurrentOwner mirrors it for display.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using CommonServiceLocator;
using Infrastructure.Constants;
using Infrastructure.DialogServices;
using Infrastructure.DialogServices.MessageBox;
using Infrastructure.Events;
using Infrastructure.FileServices;
using Infrastructure.ProcessServices;
using LogServices;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using RVSCockpit.DAL.ImportExportDAL;
using RVSCockpit.DAL.Services;
using RVSCockpit.DAL.WebServices;
using RVSCockpit.Models.ReychsDescriptor;
using RVSCockpit.Models.RVS15Version;
using RVSCockpit.ViewModels.ModalDialogs;
using RVSCockpit.ViewModels.PopupOverlay;
using SettingsService.Events;
using SettingsService.Interfaces;
using Unity;
using Unity.Resolution;

namespace RVSCockpit.ViewModels.LaunchRVS
{
  public class LaunchRVSViewmodel : BindableBase, INavigationAware
  {
    private IEventAggregator ev;
    protected ISettingsManager settings;
    protected LogServices.IRegistryService registry;
    private IDialogService dlg;
    private Infrastructure.Events.USBDetectedEventArgs.USBEventType USBType;
    private string DriveName;
    private LogServices.ILogService log;
    /// <summary>
    /// Captures the dispatcher of the constructing thread. StartRVS15Process captures it again
    /// before starting the process, and the splash thread and the exit path use it to get back onto
    /// the UI thread.
    /// </summary>
    private Dispatcher uiDispatcher = Dispatcher.CurrentDispatcher;
    private string _RvsVersion;
    private string _RvsCockpitVersion;
    /// <summary>
    /// Set when an export starts and read again in the lookup after the export commits, so it must
    /// hold the instance chosen for that export.
    /// </summary>
    private RVSInstance selectedRvs;
    private bool _IsStartRVSEnabled;
    private bool _IsProbierstubeEnabled;
    private string _Path4Export;
    private bool _IsWeitergabeEnabled;
    private bool _IsUebernahmeEnabled;
    private bool _IsDbExported;
    private ObservableCollection<RVSInstanceViewmodel> _RVSInstanceList;
    private RVSInstanceViewmodel _CurrentOwner;
    private RelayCommand<string> _StartRVSCommand;
    private IProcessHelper rvsProcess;
    /// <summary>
    /// Kept so the exit handler knows which folder and start mode the running process belongs to.
    /// </summary>
    private RunRvsArgs rvsArgs;
    /// <summary>
    /// Milliseconds the start splash stays visible at least, counted from just before the process
    /// starts.
    /// </summary>
    private const int MINIMUM_SPLASH_TIME = 5000;
    /// <summary>
    /// Static, so it is shared by every instance of this viewmodel; each start replaces it with a
    /// new stopwatch.
    /// </summary>
    private static Stopwatch timer;
    private RelayCommand _ResetUebernahmeCommand;
    private RelayCommand _ResetExportCommand;
    private RelayCommand<RVSInstanceViewmodel> _ExportCommand;
    private RelayCommand _ImportCommand;

    public LaunchRVSViewmodel()
    {
    }

    public LaunchRVSViewmodel(IEventAggregator _ev, ISettingsManager _set, LogServices.IRegistryService _reg, IDialogService _dlg, LogServices.ILogService _log)
      : this()
    {
      this.log = _log;
      this.ev = _ev;
      this.settings = _set;
      this.registry = _reg;
      this.dlg = _dlg;
      this.ev.GetEvent<ExitAppEvent>().Subscribe(this.HandleAppExit);
      this.ev.GetEvent<USBDetectedEvent>().Subscribe(this.USBEvent);
      // On a settings change, both the settings reference and the instance list are replaced;
      // going through the RVSInstanceList setter re-raises both commands' can-execute.
      this.ev.GetEvent<SettingsUpdatedEvent>().Subscribe(args =>
      {
        this.settings = args.Settings;
        this.RVSInstanceList = new ObservableCollection<RVSInstanceViewmodel>(RVSInstanceViewmodels.GetRVSInstances(this.settings, this.registry));
      });
      // Writes the backing field, so no change notification or can-execute refresh fires while the
      // object is still being built.
      this._RVSInstanceList = new ObservableCollection<RVSInstanceViewmodel>(RVSInstanceViewmodels.GetRVSInstances(this.settings, this.registry));
      if (this.registry.InstallationType == LogServices.InstallationTypeEnum.Aussenstelle)
      {
        this.log.Debug(LogItem.Create("{@SettingsManager}", this.settings));
        // At a branch office, another instance owns the database when the owner guid differs from
        // this office's own guid. The owner is then looked up in the list and is null if no entry
        // matches. Otherwise, or when this office has no instance of its own, an empty placeholder
        // is shown.
        if (this.settings.Reych.MyInstance != null && this.settings.CurrentDbOwnerGuid != this.settings.Reych.MyInstance.InstanceGuid)
          this._CurrentOwner = this._RVSInstanceList.FirstOrDefault(p => p.InstanceGuid == this.settings.CurrentDbOwnerGuid);
        else
          this._CurrentOwner = new RVSInstanceViewmodel();
      }
      // Delivered on the UI thread, because the handler navigates regions and shows dialogs.
      this.ev.GetEvent<RVSStartRequestEvent>().Subscribe(this.ProcessRvsStartRequest, ThreadOption.UIThread);
      // The command parameter is the name of a Startmode value, such as "Produktion" or
      // "Probierstube"; both execute and can-execute parse it.
      this._StartRVSCommand = this._StartRVSCommand ?? new RelayCommand<string>(this.StartRVSClick, this.CanStartRVSExecute);
      // Reading the property attaches _ExportCommand_CanExecuteChanged, so raising here runs
      // CanExport2AussenstelleExecute and sets the three hand-over flags once at start-up.
      this.Export2AussenstelleCommand.RaiseCanExecuteChanged();
      this.StartRVSCommand.RaiseCanExecuteChanged();
      this._Path4Export = this.settings.PathToLastExport;
      this._RvsCockpitVersion = this.GetVersion();
      // Passing false only fills the version text; no CSV is written during construction.
      this.SetRvsVersionString(this.registry.RVSPath, false, false);
    }

    /// <summary>
    /// Handles RVSStartRequestEvent, which ImportClick publishes after a successful take-over. It
    /// brings this view into the main region and starts the live mode.
    /// </summary>
    private void ProcessRvsStartRequest(RVSStartRequestEventArgs obj)
    {
      ServiceLocator.Current.GetInstance<IRegionManager>().RequestNavigate("MainContentRegion", new Uri("LaunchRVSView", UriKind.Relative));
      this.StartRVSClick(Startmode.Produktion.ToString());
    }

    private void USBEvent(USBDetectedEventArgs obj)
    {
      this.DriveName = obj.DriveName;
      this.USBType = obj.EventType;
    }

    private string GetVersion()
    {
      // Shows the cockpit's own installed version, taken from update info for this installation
      // type and upgrade address.
      return CockpitUpdateInfo.GetUpdateInfo(this.registry.InstallationType, this.settings.UpgradeBaseUri).InstalledVersion;
    }

    private void HandleAppExit(ExitAppEventArgs obj)
    {
    }

    public string RvsVersionString
    {
      get
      {
        return this._RvsVersion;
      }
      set
      {
        this.SetProperty(ref this._RvsVersion, value, nameof (RvsVersionString));
      }
    }

    public string RvsCockpitVersion
    {
      get
      {
        return this._RvsCockpitVersion;
      }
      set
      {
        this.SetProperty(ref this._RvsCockpitVersion, value, nameof (RvsCockpitVersion));
      }
    }

    public bool IsStartRVSEnabled
    {
      get
      {
        return this._IsStartRVSEnabled;
      }
      set
      {
        this.SetProperty(ref this._IsStartRVSEnabled, value, nameof (IsStartRVSEnabled));
      }
    }

    public bool IsProbierstubeEnabled
    {
      get
      {
        return this._IsProbierstubeEnabled;
      }
      set
      {
        this.SetProperty(ref this._IsProbierstubeEnabled, value, nameof (IsProbierstubeEnabled));
      }
    }

    public LogServices.InstallationTypeEnum InstallationsType
    {
      get
      {
        return this.registry.InstallationType;
      }
    }

    /// <summary>
    /// The setter stores the value without raising PropertyChanged, so a binding does not see later
    /// changes.
    /// </summary>
    public string Path4Export
    {
      get
      {
        return this._Path4Export;
      }
      set
      {
        this._Path4Export = value;
      }
    }

    public bool IsWeitergabeEnabled
    {
      get
      {
        return this._IsWeitergabeEnabled;
      }
      set
      {
        this.SetProperty(ref this._IsWeitergabeEnabled, value, nameof (IsWeitergabeEnabled));
      }
    }

    public bool IsUebernahmeEnabled
    {
      get
      {
        return this._IsUebernahmeEnabled;
      }
      set
      {
        this.SetProperty(ref this._IsUebernahmeEnabled, value, nameof (IsUebernahmeEnabled));
      }
    }

    /// <summary>
    /// Backed by _IsDbExported and set only by CanExport2AussenstelleExecute, which enables reset
    /// at a branch office that does not hold ownership.
    /// </summary>
    public bool IsDbExportResetEnabled
    {
      get
      {
        return this._IsDbExported;
      }
      set
      {
        this.SetProperty(ref this._IsDbExported, value, nameof (IsDbExportResetEnabled));
      }
    }

    public ObservableCollection<RVSInstanceViewmodel> RVSInstanceList
    {
      get
      {
        return this._RVSInstanceList;
      }
      set
      {
        this.SetProperty(ref this._RVSInstanceList, value, nameof (RVSInstanceList));
        this.Export2AussenstelleCommand.RaiseCanExecuteChanged();
        this.StartRVSCommand.RaiseCanExecuteChanged();
      }
    }

    public RVSInstanceViewmodel CurrentOwner
    {
      get
      {
        return this._CurrentOwner;
      }
      set
      {
        // SetProperty returns false when the value is unchanged, so the dependent text is only
        // re-raised on a real change.
        if (!this.SetProperty(ref this._CurrentOwner, value, nameof (CurrentOwner)))
          return;
        this.RaisePropertyChanged("CurrentOwnerString");
      }
    }

    public string CurrentOwnerString
    {
      get
      {
        // Only branch offices show an owner. With an owner whose guid is not empty, the text reads
        // "{Rittername} am {ExportTimestamp:G}", giving the name and the general date and time of
        // the last export. A null owner or a Guid.Empty owner gives the placeholder text. Other
        // installation types get an empty string.
        if (this.registry.InstallationType == LogServices.InstallationTypeEnum.Aussenstelle)
          return this.CurrentOwner != null && !(this.CurrentOwner.InstanceGuid == Guid.Empty) ? string.Format("{0} am {1:G}", this.CurrentOwner.Rittername, this.settings.ExportTimestamp) : "-- nicht inisitalisiert --";
        return "";
      }
    }

    public RelayCommand<string> StartRVSCommand
    {
      get
      {
        return this._StartRVSCommand;
      }
    }

    /// <summary>
    /// An unparsable parameter counts as a program error. It is logged, shown to the user, and
    /// disables the button.
    /// </summary>
    private bool CanStartRVSExecute(string arg)
    {
      Startmode startmode;
      if (!Enum.TryParse(arg, out startmode))
      {
        this.log.Error(LogItem.Create("Cannot Parse targetString=" + arg));
        this.ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.ERROR, "Programmfehler."));
        return false;
      }
      // Recomputes both start flags on every query, so the answer always reflects the current
      // files, update state and ownership.
      this.UpdateStartFlags();
      switch (startmode)
      {
        case Startmode.Produktion:
          return this.IsStartRVSEnabled;
        case Startmode.Probierstube:
          return this.IsProbierstubeEnabled;
        default:
          return false;
      }
    }

    /// <summary>
    /// Sets the live and trial start flags. Trial needs the live database file and no blocking
    /// update. Live also needs this installation to own the database. In the designer nothing is
    /// touched.
    /// </summary>
    private void UpdateStartFlags()
    {
      if (CommonConstants.IsDesignMode)
        return;
      this.IsStartRVSEnabled = false;
      this.IsProbierstubeEnabled = false;
      bool rvsDbExists = FileService.Exists(this.settings.RvsDbFullPath);
      // A blocking database update disables both start modes, even when the database file exists.
      if (DbUpdateInfoServices.GetUpdateInfo().RequiredAction == RVSCockpit.Models.RVS15Version.DbUpdateInfo.DbUpdateActionEnum.Blockade)
      {
        this.IsStartRVSEnabled = false;
        this.IsProbierstubeEnabled = false;
      }
      else if (rvsDbExists)
      {
        // Trial is allowed without ownership because it runs on a copy in the test folder.
        this.IsProbierstubeEnabled = true;
        if (this.settings.DoIHaveDbOwnership())
          this.IsStartRVSEnabled = true;
        else
          this.IsStartRVSEnabled = false;
      }
      else
      {
        this.IsStartRVSEnabled = false;
        this.IsProbierstubeEnabled = false;
      }
    }

    /// <summary>
    /// Starts the live or trial program. It refuses while rvs17.exe runs and creates the live
    /// rvsAlt copy if it is missing. In trial mode it can refresh the test folder. It checks that
    /// both the database and rvs17.exe exist in the target folder before starting. Cancelling any
    /// copy aborts the whole start.
    /// </summary>
    private void StartRVSClick(string targetString)
    {
      this.log.Information(LogItem.Create("RVS17 Start Event, Startmode=" + targetString));
      Startmode startmode;
      if (!Enum.TryParse(targetString, out startmode))
      {
        this.log.Error(LogItem.Create("Cannot Parse targetString=" + targetString));
        this.ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.ERROR, "Programmfehler."));
      }
      else
      {
        // Starting a second instance while one runs is refused, whichever mode is requested.
        if (FileService.IsProcessOpen("rvs17.exe", false))
        {
          this.ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.ERROR, "Bitte zuerst die RVS schliessen"));
        }
        else
        {
          string rvsAltFullPath = this.settings.RvsAltFullPath;
          string rvsDbFullPath = this.settings.RvsDbFullPath;
          // The first start in any mode creates the rvsAlt copy next to the live database, so this
          // copy exists before any program start.
          if (!FileService.Exists(rvsAltFullPath))
          {
            FileCopyList fileCopyList = new FileCopyList();
            fileCopyList.Add(new FileCopyArg(rvsDbFullPath, rvsAltFullPath, true, false));
            FileCopy fileCopy = ServiceLocator.Current.GetInstance<FileCopy>();
            IModalProgessWorkerView progessWorkerView = ServiceLocator.Current.GetInstance<IModalProgessWorkerView>("ModalProgessView");
            fileCopy.Title = "RVS";
            fileCopy.Headline = "Die Datenbanken rsvAlt.fmpur wird erzeugt, ...";
            fileCopy.IsCancellable = true;
            fileCopy.CloseOnComplete = true;
            // Anything but Commit, such as a user cancel, stops the start, and the program is not
            // launched.
            if (progessWorkerView.ShowDialog(fileCopy, fileCopyList).Result != CompletedState.Commit)
              return;
            // After the rvsAlt copy is made, the live folder's version CSV, if present, is written
            // back as an update record.
            if (FileService.Exists(this.settings.RvsVersionFilename))
            {
              new RvsUpdate(RvsVersion.ReadFromCsv(this.registry.RVSPath)).SaveAsCsv(this.registry.RVSPath);
            }
          }
          // Live runs from the program folder, trial from the test folder. All later paths, such
          // as rvs.fmpur, rvsAlt.fmpur and rvs17.exe, are taken from the chosen folder.
          string directoryName = this.registry.RVSPath;
          if (startmode == Startmode.Probierstube)
            directoryName = this.registry.RVSTestPath;
          this.log.Information(LogItem.Create("Starte " + directoryName));
          string rvsDbPath = Path.Combine(directoryName, "rvs.fmpur");
          string rvsAltPath = Path.Combine(directoryName, "rvsAlt.fmpur");
          bool rvsDbExists = FileService.Exists(rvsDbPath);
          this.log.Information(LogItem.Create(string.Format("Before Start RVS: Startmode={0}, rvs.fmpur exists: {1}", startmode.ToString(), rvsDbExists)));
          if (startmode == Startmode.Probierstube)
          {
            bool copyDatabases = true;
            // The user is only asked when a trial database already exists. Answering No keeps the
            // existing test data, while a missing database is always copied.
            if (rvsDbExists && MessageBoxService.Show("Sollen die vorhandenen Datenbanken der RVS Probierstube neu kopiert werden?", "Probierstube starten", MessageButton.YesNo, MessageImage.Question) == MessageResult.No)
              copyDatabases = false;
            if (copyDatabases)
            {
              // The version is read from the live folder so that it can be written into the test
              // folder after the copy. A null result just skips that step.
              RvsVersion version = RvsVersion.ReadFromCsv(this.registry.RVSPath);
              FileCopyList fileCopyList = new FileCopyList();
              fileCopyList.Add(new FileCopyArg(rvsDbFullPath, rvsDbPath, true, false));
              // The test folder gets the live database twice, as its rvs.fmpur and its
              // rvsAlt.fmpur.
              fileCopyList.Add(new FileCopyArg(rvsDbFullPath, rvsAltPath, true, false));
              FileCopy fileCopy = ServiceLocator.Current.GetInstance<FileCopy>();
              IModalProgessWorkerView progessWorkerView = ServiceLocator.Current.GetInstance<IModalProgessWorkerView>("ModalProgessView");
              fileCopy.Title = "RVS Probierstube";
              fileCopy.Headline = "Die Datenbanken werden in die Probierstube kopiert, ...";
              fileCopy.IsCancellable = true;
              fileCopy.CloseOnComplete = true;
              if (progessWorkerView.ShowDialog(fileCopy, fileCopyList).Result != CompletedState.Commit)
                return;
              if (version != null)
              {
                RvsUpdate update = new RvsUpdate(version);
                version.SaveAsCsv(directoryName);
                update.SaveAsCsv(directoryName);
              }
            }
          }
          // In live mode this is the only check of rvs.fmpur in the program folder, and a missing
          // file only produces a message.
          if (!FileService.Exists(rvsDbPath))
          {
            this.ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.ERROR, "RVS Datenbanken fehlen. RVS17 kann nicht gestartet werden."));
          }
          else
          {
            string rvsExePath = Path.Combine(directoryName, "rvs17.exe");
            if (!FileService.Exists(rvsExePath))
            {
              this.ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.ERROR, "RVS nicht gefunden und kann daher nicht gestartet werden."));
            }
            else
            {
              this.ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.INFO, startmode.ToString() + " wird gestartet"));
              RunRvsArgs args = new RunRvsArgs()
              {
                RvsExeFilename = rvsExePath,
                WorkingDirectory = directoryName,
                Startmode = startmode
              };
              this.StartRVS15Process(args);
            }
          }
        }
      }
    }

    /// <summary>
    /// Launches the program without redirection and shows a splash view. A background thread waits
    /// for the program to accept input and for the minimum splash time, then closes the splash. The
    /// Exited handler is attached before Start, so an early exit is still seen.
    /// </summary>
    private void StartRVS15Process(RunRvsArgs args)
    {
      // Stored for RvsProcess_Exited, which needs the folder and mode after the process ends.
      this.rvsArgs = args;
      this.log.Information(LogItem.Create("{@RunRvsArgs}", args));
      CredentialUtilHelper.CreateRVS15CredentialIfNotExists();
      this.ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.INFO, "RVS17 wird gestartet ..."));
      ProcessStartInfo startInfo = new ProcessStartInfo(args.RvsExeFilename)
      {
        WorkingDirectory = args.WorkingDirectory,
        UseShellExecute = false,
        RedirectStandardError = false,
        RedirectStandardInput = false,
        RedirectStandardOutput = false
      };
      // Passing true writes the update CSV for the folder about to run, marking whether it is the
      // trial environment, before the process starts.
      this.SetRvsVersionString(args.WorkingDirectory, true, args.Startmode == Startmode.Probierstube);
      this.rvsProcess = ServiceLocator.Current.GetInstance<IProcessHelper>();
      this.rvsProcess.EnableRaisingEvents = true;
      this.rvsProcess.Exited += this.RvsProcess_Exited;
      this.rvsProcess.StartInfo = startInfo;
      this.log.Information(LogItem.Create("RVS Start"));
      IUnityContainer resolver = ServiceLocator.Current.GetInstance<IUnityContainer>();
      StartRVS15Viewmodel startRVS15Viewmodel = resolver.Resolve<StartRVS15Viewmodel>();
      startRVS15Viewmodel.Title = "Starte RVS17";
      startRVS15Viewmodel.HeaderText = "Einen Moment bitte, RVS17 wird gestartet ...";
      startRVS15Viewmodel.IsCancelButtonVisible = false;
      startRVS15Viewmodel.IsFinishButtonVisible = false;
      startRVS15Viewmodel.IsStartVisible = false;
      // The viewmodel is injected through the "viewModel" constructor parameter, so the view must
      // declare a parameter of that name.
      IStartRVS15View startRVSView = resolver.Resolve<IStartRVS15View>("StartRVS15View", new ParameterOverride("viewModel", startRVS15Viewmodel));
      this.log.Debug(LogItem.Create("Show Progressbar"));
      startRVSView.Show();
      // Started before the process starts, so the splash time includes process start-up.
      LaunchRVSViewmodel.timer = new Stopwatch();
      LaunchRVSViewmodel.timer.Start();
      this.uiDispatcher = Dispatcher.CurrentDispatcher;
      this.rvsProcess.Start();
      // Waiting runs off the UI thread, so the splash view keeps rendering while the program
      // loads.
      new Thread(() =>
      {
        this.log.Debug(LogItem.Create("Before Wait Input Idle"));
        // Waits at most 30 seconds. Its result is ignored, so the splash closes even if the
        // program never becomes idle.
        this.rvsProcess.WaitForInputIdle(30000);
        // Remaining splash time is 5000 minus the elapsed milliseconds, floored at zero. If 1200
        // ms have elapsed, the thread sleeps 3800 ms. After 7000 ms it sleeps 0.
        int milliseconds = MINIMUM_SPLASH_TIME < (int) LaunchRVSViewmodel.timer.ElapsedMilliseconds ? 0 : MINIMUM_SPLASH_TIME - (int) LaunchRVSViewmodel.timer.ElapsedMilliseconds;
        this.log.Debug(LogItem.Create(string.Format("After Wait Input Idle, Remaining Time:{0}", milliseconds)));
        if (LaunchRVSViewmodel.timer != null)
        {
          LaunchRVSViewmodel.timer.Stop();
          if (milliseconds > 0)
            Thread.Sleep(milliseconds);
        }
        // The splash was created on the UI thread, so it is closed through the captured
        // dispatcher. The Start event is then published from this background thread.
        this.uiDispatcher.Invoke(() => startRVSView.Close());
        this.ev.GetEvent<Rvs15Event>().Publish(new Rvs15EventArgs(Rvs15EventArgs.RvsEventEnum.Start));
      }).Start();
      this.log.Debug(LogItem.Create("Progessbar closed"));
    }

    /// <summary>
    /// Runs on whatever thread the process helper raises Exited on. The UI work is therefore sent
    /// through the dispatcher, and Invoke blocks, so it finishes before the Exit event goes out.
    /// </summary>
    private void RvsProcess_Exited(object sender, EventArgs e)
    {
      this.log.Information(LogItem.Create("RVS exited."));
      this.rvsProcess.Close();
      this.RvsBg_RunWorkerCompleted(this.rvsArgs);
      this.ev.GetEvent<Rvs15Event>().Publish(new Rvs15EventArgs(Rvs15EventArgs.RvsEventEnum.Exit));
    }

    /// <summary>
    /// Refreshes the version text and update CSV for the folder that just ran. If no version was
    /// read, or its last update date is DateTime.MinValue, it opens the database update tab under
    /// settings.
    /// </summary>
    private void RvsBg_RunWorkerCompleted(RunRvsArgs args)
    {
      this.uiDispatcher.Invoke(() =>
      {
        // Clearing first ensures a change notification even if the text comes out the same. If the
        // version CSV is missing, the text stays empty.
        this.RvsVersionString = "";
        RvsVersion rvsVersion = this.SetRvsVersionString(args.WorkingDirectory, true, args.Startmode == Startmode.Probierstube);
        // SetRvsVersionString has saved the update record with its trial marker wherever it read a
        // version.
        this.log.Information(LogItem.Create("{@RvsVersion}", rvsVersion));
        this.ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.NONE, ""));
        // A version with a real last update date ends here. A missing version or one with
        // DateTime.MinValue counts as not updated.
        if (rvsVersion != null && !(rvsVersion.LastRvsUpdateDate == DateTime.MinValue))
          return;
        this.log.Information(LogItem.Create("Navigate to DbUpdateView"));
        IRegionManager regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
        regionManager.RequestNavigate("MainContentRegion", new Uri("SettingsView", UriKind.Relative));
        regionManager.RequestNavigate("SettingsSubTabRegion", new Uri("DbUpdateView", UriKind.Relative));
      });
    }

    /// <summary>
    /// Builds the version text from the folder's version and update CSVs. It refreshes the update
    /// record from the version and can save it with the trial marker. The version read, or null
    /// without a version CSV, is returned. Without a version CSV the display text is left as it
    /// was.
    /// </summary>
    private RvsVersion SetRvsVersionString(string workingDirectory, bool saveRvs15Update, bool isProbierstube)
    {
      this.log.Information(LogItem.Create(string.Format("workingDirectory={0}, saveRvs17Update={1}, isProbierstube={2}", workingDirectory, saveRvs15Update, isProbierstube)));
      RvsVersion rvsVersion = null;
      RvsUpdate rvsUpdate = null;
      // A missing update CSV is only logged; one is built from the version below.
      if (RvsUpdate.CsvExists(workingDirectory))
      {
        rvsUpdate = RvsUpdate.ReadFromCsv(workingDirectory);
        this.log.Information(LogItem.Create("{@RvsUpdate}", rvsUpdate));
      }
      else
        this.log.Warning(LogItem.Create("RvsUpdate not found"));
      if (RvsVersion.CsvExists(workingDirectory))
      {
        rvsVersion = RvsVersion.ReadFromCsv(workingDirectory);
        string updateHint = "";
        // Without a stored update record, one is created from the version. Otherwise the stored
        // record is brought up to date with it.
        if (rvsUpdate == null)
        {
          rvsUpdate = new RvsUpdate(rvsVersion);
        }
        else
        {
          rvsUpdate.SetRvsUpdate(rvsVersion);
        }
        // The update hint appears only with network access and when the update record says an
        // update is needed.
        if (NetworkStatus.IsAvailable && rvsUpdate.RvsUpdateStrategy == RvsUpdate.UpdateStrategy.NeedToUpdate)
          updateHint = string.Format(" (Aktualisierung verfügbar: {0} vom {1:d})", rvsUpdate.Version.ToString(), rvsVersion.LastRvsUpdateDate);
        // Only writes when asked; the constructor and OnNavigatedTo pass false, so just showing
        // the page never changes files.
        if (saveRvs15Update)
        {
          rvsUpdate.IsTestEnvironment = isProbierstube;
          rvsUpdate.SaveAsCsv(workingDirectory);
        }
        // A version without a real update date shows " ??? " plus any update hint. Otherwise the
        // text reads "{Version} vom {date}" in short date form, followed by the hint.
        if (rvsVersion.LastRvsUpdateDate == DateTime.MinValue)
          this.RvsVersionString = " ??? " + updateHint;
        else
          this.RvsVersionString = string.Format("{0} vom {1:d}", rvsVersion.Version.ToString(), rvsVersion.LastRvsUpdateDate) + updateHint;
      }
      else
      {
        this.log.Warning(LogItem.Create("RvsVersion not found, assume new installation"));
        // With no version CSV but an existing update CSV, the update record is reset and saved
        // when writing is requested.
        if (saveRvs15Update && rvsUpdate != null)
        {
          rvsUpdate.ResetRvsUpdate();
          rvsUpdate.SaveAsCsv(workingDirectory);
        }
      }
      return rvsVersion;
    }

    public RelayCommand ResetUebernahmeCommand
    {
      get
      {
        return this._ResetUebernahmeCommand = this._ResetUebernahmeCommand ?? new RelayCommand(this.ResetUebernahmeClick);
      }
    }

    /// <summary>
    /// After a Yes, resets the take-over by making the association's own guid the owner again,
    /// saving settings and refreshing the owner display and hand-over flags.
    /// </summary>
    private void ResetUebernahmeClick()
    {
      if (MessageBoxService.Show("Soll die Übernahme wirklich zurückgesetzt werden?", "RVS Datenbanken", MessageButton.YesNo, MessageImage.Question) != MessageResult.Yes)
        return;
      this.settings.CurrentDbOwnerGuid = this.settings.Reych.ReychsGuid;
      this.settings.Save();
      // FirstOrDefault yields null when no list entry carries that guid.
      this.CurrentOwner = this.RVSInstanceList.FirstOrDefault(p => p.InstanceGuid == this.settings.CurrentDbOwnerGuid);
      this.Export2AussenstelleCommand.RaiseCanExecuteChanged();
    }

    public RelayCommand ResetExportCommand
    {
      get
      {
        return this._ResetExportCommand = this._ResetExportCommand ?? new RelayCommand(this.ResetExportClick);
      }
    }

    /// <summary>
    /// Asks for confirmation, then takes back a hand-over. Ownership returns to this office's own
    /// instance, the export timestamp is cleared to DateTime.MinValue, and settings are saved.
    /// </summary>
    private void ResetExportClick()
    {
      this.dlg.ShowPopup<MessagePopupNotification, MessagePopupConfirmation>("MessagePopupView", new MessagePopupNotification(InfoTypes.QUESTION, "Möchten Sie die Weitergabe der RVS Datenbank an " + this.CurrentOwner?.Rittername + " wirklich rückgeängig machen?\nDie weitergegebene Datenbank kann danach nicht mehr zurückgenommen werden.")
      {
        Title = "RVS Weitergabe zurücksetzen",
        CancelButton = new ButtonInfo()
        {
          IsVisible = true,
          Label = "Nein"
        },
        OKButton = new ButtonInfo()
        {
          IsVisible = true,
          Label = "Ja"
        }
      }, cb =>
      {
        if (cb.ButtonClicked != Buttons.Ok)
          return;
        // The name is kept before CurrentOwner is replaced, so the confirmation message can still
        // show who had the database.
        string rittername = this.CurrentOwner?.Rittername;
        this.CurrentOwner = new RVSInstanceViewmodel();
        this.settings.CurrentDbOwnerGuid = this.settings.Reych.MyInstance.InstanceGuid;
        this.settings.ExportTimestamp = DateTime.MinValue;
        this.settings.Save();
        this.ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.INFO, "Weitergabe an " + rittername + " zurückgesetzt."));
      });
    }

    public RelayCommand<RVSInstanceViewmodel> Export2AussenstelleCommand
    {
      get
      {
        // The command has no can-execute delegate. Enablement is exposed through the
        // IsWeitergabeEnabled, IsUebernahmeEnabled and IsDbExportResetEnabled flags, which the
        // attached handler recomputes.
        if (this._ExportCommand == null)
        {
          this._ExportCommand = new RelayCommand<RVSInstanceViewmodel>(this.Export2AussenstelleClick);
          this._ExportCommand.CanExecuteChanged += this._ExportCommand_CanExecuteChanged;
        }
        return this._ExportCommand;
      }
    }

    private void _ExportCommand_CanExecuteChanged(object sender, EventArgs e)
    {
      this.CanExport2AussenstelleExecute();
    }

    /// <summary>
    /// Sets the hand-over flags. If the association guid is empty, nothing is enabled. An owner may
    /// hand over, but outside a lab only when the association has instances. A branch office
    /// without ownership may take over and reset. Any other non-owner may only take over. It
    /// returns the reset flag.
    /// </summary>
    private bool CanExport2AussenstelleExecute()
    {
      this.IsDbExportResetEnabled = false;
      this.IsUebernahmeEnabled = false;
      this.IsWeitergabeEnabled = false;
      // An empty association guid leaves all three flags false.
      if (this.settings.Reych.ReychsGuid != Guid.Empty)
      {
        if (this.settings.DoIHaveDbOwnership())
        {
          // A lab owner may always hand over. Other owners need at least one configured instance
          // to hand over to, and with none, every flag stays false.
          if (this.registry.InstallationType == LogServices.InstallationTypeEnum.Labor)
          {
            this.IsDbExportResetEnabled = false;
            this.IsUebernahmeEnabled = false;
            this.IsWeitergabeEnabled = true;
          }
          else if (this.settings.Reych.RVSInstances.Any())
          {
            this.IsDbExportResetEnabled = false;
            this.IsUebernahmeEnabled = false;
            this.IsWeitergabeEnabled = true;
          }
        }
        else if (this.registry.InstallationType == LogServices.InstallationTypeEnum.Aussenstelle)
        {
          // A branch office that does not hold the database can take it over or reset the
          // hand-over.
          this.IsDbExportResetEnabled = true;
          this.IsUebernahmeEnabled = true;
          this.IsWeitergabeEnabled = false;
        }
        else
        {
          this.IsWeitergabeEnabled = false;
          this.IsUebernahmeEnabled = true;
          this.IsDbExportResetEnabled = false;
        }
      }
      else
        this.IsUebernahmeEnabled = false;
      return this.IsDbExportResetEnabled;
    }

    /// <summary>
    /// Hands the database to the chosen instance. The export dialog collects password, comment and
    /// target file, then the packing runs in a progress worker. On success the new owner is shown,
    /// the flags are recomputed and the target folder is opened in the shell.
    /// </summary>
    private void Export2AussenstelleClick(RVSInstanceViewmodel obj)
    {
      if (FileService.IsProcessOpen("rvs17.exe", false))
      {
        MessageBoxService.Show("Bitte zuerst RVS17 beenden");
      }
      else
      {
        // Stored before the dialog because the owner lookup after the export reads it.
        this.selectedRvs = obj.GetRVSInstance();
        this.ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.NONE, ""));
        ExportDialogViewmodel exportDialog = ServiceLocator.Current.GetInstance<ExportDialogViewmodel>();
        exportDialog.PathToExportedRvs = this.settings.PathToLastExport;
        exportDialog.RVSInstance = obj;
        ExportDialogResult result = ServiceLocator.Current.GetInstance<IModalDialogView<ExportDialogViewmodel, ExportDialogResult>>().ShowDialog(exportDialog);
        // A cancelled dialog ends the export and leaves ownership and settings untouched.
        if (result.Result != CompletedState.Commit)
          return;
        ExportRVS15Args exportArgs = new ExportRVS15Args()
        {
          Password = result.Password,
          Comment = result.Comment,
          DestinationFileName = result.DestinationFileName,
          DestinationInstance = this.selectedRvs,
          SavePassword = result.SavePassword
        };
        ExportRVS15 exportRvs = ServiceLocator.Current.GetInstance<ExportRVS15>();
        IModalProgessWorkerView progessWorkerView = ServiceLocator.Current.GetInstance<IModalProgessWorkerView>("ModalProgessView");
        exportRvs.Title = "RVS17 Weitergeben";
        exportRvs.Headline = "Verpacken der Datenbanken für die Weitergabe";
        exportRvs.IsCancellable = true;
        exportRvs.CloseOnComplete = true;
        if (progessWorkerView.ShowDialog(exportRvs, exportArgs).Result != CompletedState.Commit)
          return;
        // The displayed owner is the list entry with the exported instance's guid, or null if the
        // list has none.
        this.CurrentOwner = this.RVSInstanceList.FirstOrDefault(p => p.InstanceGuid == this.selectedRvs.InstanceGuid);
        this.Export2AussenstelleCommand.RaiseCanExecuteChanged();
        // Opening a folder path with the "open" verb and shell execute shows the folder containing
        // the packed file.
        Process.Start(new ProcessStartInfo()
        {
          FileName = Path.GetDirectoryName(result.DestinationFileName),
          UseShellExecute = true,
          Verb = "open"
        });
      }
    }

    public RelayCommand ImportCommand
    {
      get
      {
        return this._ImportCommand = this._ImportCommand ?? new RelayCommand(this.ImportClick);
      }
    }

    /// <summary>
    /// Takes over a packed database. The import dialog collects file and password, and the
    /// unpacking runs in a progress worker. On success this office becomes the displayed owner and
    /// a live start is requested.
    /// </summary>
    private void ImportClick()
    {
      this.ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.NONE, ""));
      ImportDialogViewmodel importDialog = ServiceLocator.Current.GetInstance<ImportDialogViewmodel>();
      importDialog.PathToExportedRvs = this.settings.PathToLastExport;
      // The source instance is the current owner from settings. In a lab the first list entry is
      // used instead.
      RVSInstanceViewmodel rvsInstance = this.RVSInstanceList.FirstOrDefault(p => p.InstanceGuid == this.settings.CurrentDbOwnerGuid);
      if (this.registry.InstallationType == LogServices.InstallationTypeEnum.Labor)
        rvsInstance = this.RVSInstanceList[0];
      importDialog.RVSInstance = rvsInstance;
      ImportDialogResult result = ServiceLocator.Current.GetInstance<IModalDialogView<ImportDialogViewmodel, ImportDialogResult>>().ShowDialog(importDialog);
      if (result.Result != CompletedState.Commit)
        return;
      ImportRVS15Arg importArgs = new ImportRVS15Arg()
      {
        Password = result.Password,
        ImportZipFilename = result.FileName,
        SavePassword = result.SavePassword,
        SourceInstance = rvsInstance?.GetRVSInstance()
      };
      ImportRVS15 importRvs = ServiceLocator.Current.GetInstance<ImportRVS15>();
      IModalProgessWorkerView progessWorkerView = ServiceLocator.Current.GetInstance<IModalProgessWorkerView>("ModalProgessView");
      importRvs.Title = "RVS Datenbanken übernehmen";
      importRvs.Headline = "Übernehmen der Datenbanken aus " + Path.GetFileName(result.FileName);
      importRvs.IsCancellable = true;
      importRvs.CloseOnComplete = true;
      // Cancelling or failing the import leaves the displayed owner and flags unchanged and starts
      // nothing.
      if (progessWorkerView.ShowDialog(importRvs, importArgs).Result != CompletedState.Commit)
        return;
      this.CurrentOwner = new RVSInstanceViewmodel(this.settings.Reych.MyInstance);
      this.Export2AussenstelleCommand.RaiseCanExecuteChanged();
      // Handled by ProcessRvsStartRequest in this class, which navigates here and starts the live
      // mode.
      this.ev.GetEvent<RVSStartRequestEvent>().Publish(new RVSStartRequestEventArgs());
    }

    /// <summary>
    /// Each arrival refreshes both sets of enable flags, clears the status line and rebuilds the
    /// version text without writing files. It warns when there is no network, since update hints
    /// need it.
    /// </summary>
    public void OnNavigatedTo(NavigationContext navigationContext)
    {
      this.Export2AussenstelleCommand.RaiseCanExecuteChanged();
      this.StartRVSCommand.RaiseCanExecuteChanged();
      this.ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.NONE, ""));
      this.SetRvsVersionString(this.registry.RVSPath, false, false);
      if (NetworkStatus.IsAvailable)
        return;
      this.ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.WARNING, "Keine Internetverbindung."));
    }

    /// <summary>
    /// Returning true lets Prism reuse this instance for every navigation to the view, so the state
    /// kept in fields survives between visits.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
      return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }
  }
}
