/*
 * View model for a backup screen. It lists the archive files in a backup folder, with their total
 * size and the free space on the drive, and shows the file times of the current rvs.fmpur file. It
 * runs backup and restore jobs inside a modal progress window. The list is rebuilt by
 * FillItemList, called directly or through CanBackupExecute from the constructor, navigation, USB
 * notifications, folder selection, backup, restore and delete. CanBackupExecute is not a pure
 * check: it clears the status text, reloads the list and sets IsBackupEnabled. Status and error
 * text go out over SetMessageEvent, and a successful restore publishes RVSStartRequestEvent.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using Infrastructure.DialogServices;
using Infrastructure.DialogServices.MessageBox;
using Infrastructure.Events;
using Infrastructure.FileServices;
using Infrastructure.FrameworkDialogs;
using LogServices;
using SettingsService.Interfaces;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using RVSCockpit.DAL.BackupRestore;
using RVSCockpit.DAL.Services;
using RVSCockpit.Models.Backup;
using RVSCockpit.ViewModels.ModalDialogs;
using Unity;
using System.Linq;
using CommonServiceLocator;

namespace RVSCockpit.ViewModels.RVSBackup
    {
    public class BackupRestoreViewmodel : BindableBase, INavigationAware
        {
        /// <summary>
        /// Name of the file whose presence in the PathToRvs folder turns on the details filled by
        /// SetRvsValues.
        /// </summary>
        public const string RvsFilename = "rvs.fmpur";
        public const string ZipExtension = "zip";
        public const string BakExtension = "bak";
        public const string fnBackupId = "BackupId.xml";
        
        /// <summary>
        /// Drive name and event type from the latest USB notification, stored by USBEvent.
        /// </summary>
        private USBDetectedEventArgs.USBEventType USBType;
        private string DriveName;
        /// <summary>
        /// Services injected by the six-argument constructor. The parameterless constructor leaves
        /// every one of them null, and FillItemList then returns early on the null log while
        /// ShowMessage returns early on the null event aggregator.
        /// </summary>
        private IEventAggregator ev = null;
        private ISettingsManager settings = null;
        internal IRegistryService registry = null;
        private Infrastructure.FrameworkDialogs.IFolderBrowserDialog folderdlg;
        private Infrastructure.DialogServices.IDialogService dlg;
        private ILogService log;
      
        private string _Comment;
        private ObservableCollection<BackupItemModel> _BackupItemList;
        private string _PathToBackup;
        private long _TotalSize;
        private long _FreeSpaceOnDrive;
        private bool _RvsShowDetails;
        private string _RvsCurrent;
        private DateTime _RvsCreated;
        private DateTime _RvsLastWrite;
        private DateTime _RvsDatenCreated;
        private DateTime _RvsDatenLastWrite;
        private string _PathToRvs;
        private string version;
        private bool _IsBackupEnabled;

        /// <summary>
        /// Sets no services and loads no list.
        /// </summary>
        public BackupRestoreViewmodel()
            {

            }

        /// <summary>
        /// Loads the list and the RVS details straight away, so the screen is filled before the
        /// first navigation. USBDetectedEvent is subscribed first, so drive changes from this point
        /// on refresh the screen through USBEvent.
        /// </summary>
        public BackupRestoreViewmodel(IEventAggregator _ev, ISettingsManager _set, IRegistryService _reg,
            Infrastructure.DialogServices.IDialogService _dlg, ILogService _log,
            Infrastructure.FrameworkDialogs.IFolderBrowserDialog _fdlg)
            {
            ev = _ev;
            settings = _set;
            registry = _reg;
            folderdlg = _fdlg;
            dlg = _dlg;
            log = _log;
            
            // add subscribtion 
            ev.GetEvent<USBDetectedEvent>().Subscribe(USBEvent);

            // Define initial values          
            _BackupItemList = new ObservableCollection<BackupItemModel>();
            // Starts from the folder that ExecuteSelectTargetPathClick saved to settings.
            _PathToBackup = settings.PathToBackup;
               _PathToRvs = registry.RVSPath;
           
            // Must exist before any sort click, since ExecuteSortClick reads it without a null
            // check.
            _HeaderSort = new BackupItemHeaderViewModel();

            FillItemList();
            version = GetVersion();
            }

   

        /// <summary>
        /// Called on each USB notification. CanExecute is called for the side effects of
        /// CanBackupExecute, which reloads the list and sets IsBackupEnabled; the returned bool is
        /// discarded.
        /// </summary>
        private void USBEvent(USBDetectedEventArgs obj)
            {
            this.DriveName = obj.DriveName;
            this.USBType = obj.EventType;
            DoBackupCommand.CanExecute();
            }

        private string GetVersion()
            {
            Version v = new Version("0.0.0.1");

            if (Assembly.GetEntryAssembly() != null) 
                { v =  Assembly.GetEntryAssembly().GetName().Version; }

            return string.Format("Version {0}", v);
            }

        private void SetRvsValues()
            {
            // Hides the details first, so they stay hidden unless the file is found below; values
            // from an earlier call stay in the properties but are not shown.
            RvsShowDetails = false;
            
            if (!String.IsNullOrEmpty(PathToRvs)) 
                {
                string filename = System.IO.Path.Combine(PathToRvs, RvsFilename);


                if (FileService.Exists(filename))
                    {
                    FileInfo fi = FileService.GetFileInfo(filename);

                    RvsCurrent = filename;
                    RvsCreated = fi.CreationTime;
                    RvsLastWrite = fi.LastWriteTime;
                    RvsShowDetails = true;                  
                    }
                }
            }

        /// <summary>
        /// Rebuilds the archive list and size figures. The RVS details are refreshed and the list
        /// is emptied before the path checks, so an empty or missing backup folder leaves an empty
        /// list rather than old entries.
        /// </summary>
        private void FillItemList()
            {
            // Guard for the parameterless constructor, which sets no services.
            if (log == null) return;

            // Fill properties
            SetRvsValues();

            // Fill BackupItem List
            BackupItemList = new ObservableCollection<BackupItemModel>();


            // No folder chosen yet: the list stays empty and TotalSize keeps its previous value,
            // since it is only reset below.
            if (String.IsNullOrEmpty(PathToBackup)) return;


            TotalSize = 0;

            // An empty message clears any earlier status text.
            ShowMessage("");
            if (!Directory.Exists(PathToBackup))
                {
                ShowMessage("Backup Pfad nicht gefunden " + PathToBackup +". Evtl. USB Speicher anschliessen ...");
                return;
                }

            // Totals and free space come back with the item list from this same call.
            BackupItemModels result = Restore.GetBackupItemModelList(PathToBackup);



            // Fill Numbers for new and restored data
            TotalSize = result.TotalSize;
            FreeSpaceOnDrive = result.FreeSpaceOnDrive;

            // A fresh list is always shown in descending filename order. HeaderSort is not touched
            // here, so its column indicators keep the state from the last sort click.
            BackupItemList = new ObservableCollection<BackupItemModel>(result.BackupItems.OrderByDescending(fn => fn.Filename));
            }


        /// <summary>
        /// Comment for backup
        /// </summary>
        public string Comment
            {
            // Read by ExecuteBackupClick and set to empty by BackupComplete, which the view is told.
            get { return _Comment; }
            set { SetProperty(ref _Comment, value); }
        }


        public ObservableCollection<BackupItemModel> BackupItemList
            {
            get { return _BackupItemList; }
            // SetProperty raises change notification only when a different collection instance is
            // assigned; FillItemList and the column cases of ExecuteSortClick assign new ones.
            set { SetProperty(ref _BackupItemList,value); }
            }

        /// <summary>
        /// Path to backup archives/folders
        /// </summary>
        public string PathToBackup
            {
            get { return _PathToBackup; }
            // Setting this alone neither saves it nor reloads the list;
            // ExecuteSelectTargetPathClick does both after setting it.
            set { SetProperty(ref _PathToBackup,value); }
            }
        
       
        /// <summary>
        /// Size of Backup directory
        /// </summary>
        public long TotalSize
            {
            get { return _TotalSize; }
            set { SetProperty(ref _TotalSize,value); }
            }

        public long FreeSpaceOnDrive
            {
            get { return _FreeSpaceOnDrive; }
            set { SetProperty(ref _FreeSpaceOnDrive,value); }
            }

        public bool RvsShowDetails
            {
            // True only while the last SetRvsValues call found rvs.fmpur in PathToRvs.
            get { return _RvsShowDetails; }
            set { SetProperty(ref _RvsShowDetails,value); }
            }
      

        public string RvsCurrent
            {
            get { return _RvsCurrent; }
            set { SetProperty(ref _RvsCurrent,value); }
            }

        public DateTime RvsCreated
            {
            get { return _RvsCreated; }
            set { SetProperty(ref _RvsCreated,value); }
            }

        public DateTime RvsLastWrite
            {
            get { return _RvsLastWrite; }
            set { SetProperty(ref _RvsLastWrite,value); }
            }


        public DateTime RvsDatenCreated
            {
            get { return _RvsDatenCreated; }
            set { SetProperty(ref _RvsDatenCreated,value); }
            }


        public DateTime RvsDatenLastWrite
            {
            get { return _RvsDatenLastWrite; }
            set { SetProperty(ref _RvsDatenLastWrite,value); }
            }

       
        public string PathToRvs
            {
            // Read from the registry service on every access, so a changed RVS path takes effect
            // on the next refresh or check.
            get { return registry.RVSPath; }
            }
        



        public string Version
            {
            get { return version; }
            set { this.SetProperty(ref version, value); }
            }


        public bool IsBackupEnabled
            {
            get { return _IsBackupEnabled; }
            // Set by CanBackupExecute: true only when the backup folder exists and PathToRvs is
            // not empty.
            set { SetProperty(ref _IsBackupEnabled,value); }
            }
      

        #region SelectTargetPathCommand
        private RelayCommand _SelectTargetPathCommand;
        public RelayCommand SelectTargetPathCommand
            {
            get
                {
                // Created on first access and reused afterwards.
                _SelectTargetPathCommand = _SelectTargetPathCommand ?? new RelayCommand(
                    ExecuteSelectTargetPathClick);
                return _SelectTargetPathCommand;
                }
            }


        /// <summary>
        /// Lets the user pick the backup folder, saves the choice to settings and reloads the list.
        /// </summary>
        private void ExecuteSelectTargetPathClick()
            {
            //Show Browse Folder
            folderdlg.Description = "Ordner für die Sicherung wählen";
            folderdlg.ShowNewFolderButton = true;
            // Opens at the saved folder, or at C:\ when none is saved.
            folderdlg.SelectedPath = String.IsNullOrEmpty(settings.PathToBackup) ? "C:\\" : settings.PathToBackup;

            if (dlg.ShowFolderBrowserDialog(folderdlg) == DialogResult.OK)
            {
            // Rejects the RVS folder itself as target; returning here skips the save and the
            // reload below.
            if (PathToRvs == folderdlg.SelectedPath)
                 {
                    // if path equals path to rvs show error
                    ShowErrorMessage("Das Zielverzeichnis " + folderdlg.SelectedPath + " darf nicht gleich dem Quellverzeichnis " + PathToRvs + " sein.");
                    return;
                    }

                PathToBackup = folderdlg.SelectedPath;
                // Saved at once, so the next constructor starts from this folder.
                settings.PathToBackup = PathToBackup;
                settings.Save();
                }


            // Runs after a cancelled dialog too, so the list is refreshed in that case as well.
            FillItemList();
            

            // Asks for the backup command's state to be re-evaluated through CanBackupExecute,
            // which reloads the list again when the folder exists.
            DoBackupCommand.RaiseCanExecuteChanged();
            }

        #endregion

        #region DoBackupCommand
        private RelayCommand _DoBackupCommand;
        public RelayCommand DoBackupCommand
            {
            get
                {
                _DoBackupCommand = _DoBackupCommand ?? new RelayCommand(
                    ExecuteBackupClick, CanBackupExecute);
                return _DoBackupCommand;
                }
            }

        /// <summary>
        /// Clears the message, resets IsBackupEnabled, then either reloads the list or shows the
        /// missing-folder message and empties the list. For example, with an existing backup folder
        /// but an empty RVS path from the registry, the list is loaded yet the result is false.
        /// </summary>
        private bool CanBackupExecute()
            {
            ShowMessage("");
            IsBackupEnabled = false;

            if (Directory.Exists(PathToBackup))
                {
                FillItemList();
                if (!String.IsNullOrEmpty(PathToRvs)) IsBackupEnabled = true;
                return IsBackupEnabled;
                }
            ShowMessage("Backup Pfad nicht gefunden " + PathToBackup + ". Evtl. USB Speicher anschliessen ...");
            // Empties the current instance in place, whereas FillItemList assigns a new one.
            BackupItemList.Clear();
            IsBackupEnabled = false;

            return false;
            }

        /// <summary>
        /// Runs the backup job in the modal progress window resolved under the name
        /// "ModalProgessView". The job receives the current comment and the target folder.
        /// </summary>
        private void ExecuteBackupClick()
            {
            BackupArg args = new BackupArg { Comment = this.Comment, PathToBackup = this.PathToBackup };
            // The job and the window are resolved from the container on each click rather than
            // injected.
            Backup backup = ServiceLocator.Current.GetInstance<Backup>();
            var progressView = ServiceLocator.Current.GetInstance<IModalProgessWorkerView>("ModalProgessView");
            backup.Title = "Datenbanken sichern";
            backup.Headline = "Packe RVS Datenbanken in Sicherungsdatei";
            backup.IsCancellable = true;
            // The user can cancel, and the window closes by itself when the job is done.
            backup.CloseOnComplete = true;

            var result = progressView.ShowDialog(backup, args);
            // Anything other than OK, including a cancel, is reported as a backup error; the
            // comment and the list are then left as they were.
            if (result.Result != CompletedState.OK)
            {
            ShowErrorMessage("Fehler bei Backup");
            return;
            }

            // set message in window
            ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.InfoMessage, "Backup erfolgreich"));

            BackupComplete();
            }

        /// <summary>
        /// Same event as ShowMessage, but with the Error type.
        /// </summary>
        private void ShowErrorMessage(string v)
            {
            ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.Error, v));
            }

        /// <summary>
        /// Shared finish for backup and restore: clears the comment so the next backup starts
        /// without one, then reloads the list.
        /// </summary>
        private void BackupComplete()
            {
            // reset comment after successful backup
            Comment = "";

            FillItemList();
            }

        #endregion" DoBackupCommand"

        #region DoRestoreCommand
        private RelayCommand<BackupItemModel> _DoRestoreCommand;
        public RelayCommand<BackupItemModel> DoRestoreCommand
            {
            get
                {
                _DoRestoreCommand = _DoRestoreCommand ?? new RelayCommand<BackupItemModel>(ExecuteRestoreClick);
                return _DoRestoreCommand;
                }
            }

        /// <summary>
        /// Restores the chosen archive from PathToBackup after Restore.ValidateRestore has checked
        /// it. The file must still exist on disk, and the shown list can be older than the folder
        /// contents.
        /// </summary>
        private void ExecuteRestoreClick(BackupItemModel backupItem)
            {
            var filename = Path.Combine(PathToBackup, backupItem.Filename);

            if (!FileService.Exists(filename))
            {
            ShowErrorMessage("Datei " + filename + " nicht gefunden");
            return;
            }

            // Only ValidationOk, reached directly or after the user agrees, leads to a restore;
            // every other result returns without starting a job.
            switch (Restore.ValidateRestore(filename))
                {
                // Here the user is asked whether an archive from another installation should be
                // restored anyway. Yes jumps into the ValidationOk branch through goto case; No
                // shows a cancel message.
                case Restore.ResultCode.UserAbortion:
                    if (MessageBoxService.Show("Die Sicherung stammt von einer anderen Installation. Wollen Sie die RVS trotzdem einspielen?", "RVS Wiederherstellen", MessageButton.YesNo) == MessageResult.Yes)
                        {

                        goto case Restore.ResultCode.ValidationOk;
                        }

                    ShowMessage("Wiederherstellen vom Benutzer abgebrochen");
                    return;
                // An archive from another version is refused: the user is told and nothing else
                // happens.
                case Restore.ResultCode.SchemaDifference:
                    MessageBoxService.Show("Die Sicherung stammt von einer anderen Version und kann nicht eingespielt werden.", "RVS Wiederherstellen", MessageButton.OK);
                    return;

                // Returns without any message from this method.
                case Restore.ResultCode.WrongDrive:
                    return;

                case Restore.ResultCode.ValidationOk:
                    {
                    // Same pattern as ExecuteBackupClick: job and progress window come from the
                    // container, and the job is cancellable and closes on completion.
                    Restore restore = ServiceLocator.Current.GetInstance<Restore>();
                    RestoreArg args = new RestoreArg { BackupFilename = filename };
                    var progressView =
                        ServiceLocator.Current.GetInstance<IModalProgessWorkerView>("ModalProgessView");
                    restore.Title = "Datenbanken wiederherstellen";
                    restore.Headline = "Entpacken der Sicherung ...";
                    restore.IsCancellable = true;
                    restore.CloseOnComplete = true;
                    var result = progressView.ShowDialog(restore, args);
                    if (result.Result != CompletedState.OK)
                        {
                        ShowErrorMessage("Fehler bei Wiederherstellung");
                        return;
                        }

                    // Reloads the list and clears the comment before the start request is
                    // published.
                    BackupComplete();

                    //Publish event that the connection must be updated
                    ev.GetEvent<RVSStartRequestEvent>().Publish(new RVSStartRequestEventArgs());

                    return;
                    }
                default:
                    return;
                }

            }
        #endregion DoRestoreCommand

        #region Show Message in GUI

        /// <summary>
        /// Sends the text as an info message over SetMessageEvent and passes DoNotLog on with it.
        /// Returns quietly when there is no event aggregator.
        /// </summary>
        internal void ShowMessage(string msg, bool DoNotLog)
            {
            if (ev == null) return;

            ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.InfoMessage, msg, DoNotLog));            
            }

        /// <summary>
        /// Logs by default; an empty string is used throughout to clear the shown message.
        /// </summary>
        internal void ShowMessage(string msg)
            {
            ShowMessage(msg, false);
            }
        #endregion

        #region SortCommand
        private RelayCommand<String> _SortCommand;
        public RelayCommand<String> SortCommand
            {
            get
                {
                _SortCommand = _SortCommand ?? new RelayCommand<String>(ExecuteSortClick);
                return _SortCommand;
                }
            }


        /// <summary>
        /// Column keys matched by ExecuteSortClick; a SortCommand parameter must equal one of them
        /// to sort.
        /// </summary>
        public string SortName { get { return SrtName; } }
        public string SortSize { get { return SrtSize; } }
        public string SortCreated { get { return SrtCreated; } }
        public string SortModfied { get { return SrtModified; } }


        private const string SrtName = "Name";
        private const string SrtSize = "Size";
        private const string SrtCreated = "Created";
        private const string SrtModified = "Modified";

        /// <summary>
        /// Sort direction per column; set in the constructor and, within this class, changed only
        /// by ExecuteSortClick.
        /// </summary>
        private BackupItemHeaderViewModel _HeaderSort;
        /// <summary>
        /// Sorting for backup items list
        /// </summary>
        public BackupItemHeaderViewModel HeaderSort
            {
            get { return _HeaderSort; }
            set { SetProperty(ref _HeaderSort,value);} 
            }

        /// <summary>
        /// Sorts the loaded list by the clicked column and toggles the direction. Any state other
        /// than Up sorts ascending and sets Up; Up sorts descending and sets Down. Example for
        /// Size: Unknown gives ascending, the next click descending, the third ascending again. The
        /// other three columns are reset to Unknown, so only one header shows a direction.
        /// </summary>
        private void ExecuteSortClick(String column)
            {
            // Kept for an unknown column: the same instance is assigned back, so SetProperty
            // raises no change.
            ObservableCollection<BackupItemModel> tempList = this.BackupItemList;

            switch (column)
                {
                case SrtName:


                    if (HeaderSort.SortOrderFileName != BackupItemHeaderViewModel.SortOrderEnum.Up)
                        {
                        tempList = new ObservableCollection<BackupItemModel>(BackupItemList.OrderBy(p => p.Filename));
                        HeaderSort.SortOrderFileName = BackupItemHeaderViewModel.SortOrderEnum.Up;
                        }
                    else
                        {
                        tempList = new ObservableCollection<BackupItemModel>(BackupItemList.OrderByDescending(p => p.Filename));
                        HeaderSort.SortOrderFileName = BackupItemHeaderViewModel.SortOrderEnum.Down;
                        }

                    HeaderSort.SortOrderCreated = BackupItemHeaderViewModel.SortOrderEnum.Unknown;
                    HeaderSort.SortOrderFileSize = BackupItemHeaderViewModel.SortOrderEnum.Unknown;
                    HeaderSort.SortOrderModified = BackupItemHeaderViewModel.SortOrderEnum.Unknown;

                    break;

                case SrtSize:

                    if (HeaderSort.SortOrderFileSize != BackupItemHeaderViewModel.SortOrderEnum.Up)
                        {
                        tempList = new ObservableCollection<BackupItemModel>(BackupItemList.OrderBy(p => p.FileSize));
                        HeaderSort.SortOrderFileSize = BackupItemHeaderViewModel.SortOrderEnum.Up;
                        }
                    else
                        {
                        tempList = new ObservableCollection<BackupItemModel>(BackupItemList.OrderByDescending(p => p.FileSize));
                        HeaderSort.SortOrderFileSize = BackupItemHeaderViewModel.SortOrderEnum.Down;
                        }

                    HeaderSort.SortOrderFileName = BackupItemHeaderViewModel.SortOrderEnum.Unknown;
                    HeaderSort.SortOrderCreated = BackupItemHeaderViewModel.SortOrderEnum.Unknown;
                    HeaderSort.SortOrderModified = BackupItemHeaderViewModel.SortOrderEnum.Unknown;

                    break;

                case SrtCreated:

                    if (HeaderSort.SortOrderCreated != BackupItemHeaderViewModel.SortOrderEnum.Up)
                        {
                        tempList = new ObservableCollection<BackupItemModel>(BackupItemList.OrderBy(p => p.Created));
                        HeaderSort.SortOrderCreated = BackupItemHeaderViewModel.SortOrderEnum.Up;
                        }
                    else
                        {
                        tempList = new ObservableCollection<BackupItemModel>(BackupItemList.OrderByDescending(p => p.Created));
                        HeaderSort.SortOrderCreated = BackupItemHeaderViewModel.SortOrderEnum.Down;
                        }

                    HeaderSort.SortOrderFileName = BackupItemHeaderViewModel.SortOrderEnum.Unknown;
                    HeaderSort.SortOrderFileSize = BackupItemHeaderViewModel.SortOrderEnum.Unknown;
                    HeaderSort.SortOrderModified = BackupItemHeaderViewModel.SortOrderEnum.Unknown;

                    break;

                case SrtModified:

                    if (HeaderSort.SortOrderModified != BackupItemHeaderViewModel.SortOrderEnum.Up)
                        {
                        tempList = new ObservableCollection<BackupItemModel>(BackupItemList.OrderBy(p => p.LastModified));
                        HeaderSort.SortOrderModified = BackupItemHeaderViewModel.SortOrderEnum.Up;
                        }
                    else
                        {
                        tempList = new ObservableCollection<BackupItemModel>(BackupItemList.OrderByDescending(p => p.LastModified));
                        HeaderSort.SortOrderModified = BackupItemHeaderViewModel.SortOrderEnum.Down;
                        }

                    HeaderSort.SortOrderFileName = BackupItemHeaderViewModel.SortOrderEnum.Unknown;
                    HeaderSort.SortOrderCreated = BackupItemHeaderViewModel.SortOrderEnum.Unknown;
                    HeaderSort.SortOrderFileSize = BackupItemHeaderViewModel.SortOrderEnum.Unknown;

                    break;

                // An unknown key clears every direction but leaves the order of the list as it is.
                default:

                    HeaderSort.SortOrderFileName = BackupItemHeaderViewModel.SortOrderEnum.Unknown;
                    HeaderSort.SortOrderCreated = BackupItemHeaderViewModel.SortOrderEnum.Unknown;
                    HeaderSort.SortOrderFileSize = BackupItemHeaderViewModel.SortOrderEnum.Unknown;
                    HeaderSort.SortOrderModified = BackupItemHeaderViewModel.SortOrderEnum.Unknown;

                    break;
                }
            // Each column case assigns a new collection, which notifies the view; the items inside
            // are the same objects.
            BackupItemList = tempList;

            }

        #endregion " SortCommand " 

        #region DeleteCommand
        private RelayCommand<BackupItemModel> _DeleteCommand;
        public RelayCommand<BackupItemModel> DeleteCommand
            {
            get
                {
                _DeleteCommand = _DeleteCommand ?? new RelayCommand<BackupItemModel>(ExecuteDeleteClick);
                return _DeleteCommand;
                }
            }


        /// <summary>
        /// Deletes the archive file from the backup folder. A file already gone is skipped
        /// silently, and a failed delete shows the exception message in a box.
        /// </summary>
        private void ExecuteDeleteClick(BackupItemModel selectedItem)
            {
            string filename = Path.Combine(PathToBackup, selectedItem.Filename);

            // first try to delete file
            if (FileService.Exists(filename))
                {
                try
                    {
                    FileService.Delete(filename);
                    }
                catch (Exception ex)
                    {
                    MessageBoxService.Show("Die Datei " + filename + " konnte nicht gelöscht werden.\n" + ex.Message);
                    }
                }

            // Reloads in every case, so the list matches the folder after success, failure or a
            // missing file.
            FillItemList();        

            }

        #endregion


        /// <summary>
        /// Called, when navigation occurs
        /// </summary>
        /// <param name="navigationContext"></param>
        /// <remarks>Refresh data list everytime navigated to</remarks>
        public void OnNavigatedTo(NavigationContext navigationContext)
            {
            // Refreshes on each navigation. CanExecute is called for the side effects of
            // CanBackupExecute, which reloads the list a second time when the folder exists.
            FillItemList();
            DoBackupCommand.CanExecute();
            }


        /// <summary>
        /// Hook stubbed for the INavigationAware interface
        /// </summary>
        /// <param name="navigationContext"></param>
        /// <returns>True as default</returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
            {
            // Returning true lets Prism reuse this instance for navigation instead of creating a
            // new one.
            return true;
            }


        /// <summary>
        /// Hook stubbed for the INavigationAware interface
        /// </summary>
        /// <param name="navigationContext"></param>
        public void OnNavigatedFrom(NavigationContext navigationContext)
            {
            }

        }
    }
