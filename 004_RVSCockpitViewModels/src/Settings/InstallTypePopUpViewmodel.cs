/*
 * Dialog view model in which the user picks an installation type and enters a Reychs number, a
 * Reychs name and a Sassen name. The dialog host calls OnActivate with an
 * InstallTypePopupNotification, which fills the type list, takes the current type from the
 * registry and prefills the fields from the notification's argument. Every change to a field
 * recomputes IsSaveEnabled through CanSaveExecute. Save publishes a warning through the event
 * aggregator when a required name is empty, otherwise it passes a confirmed
 * InstallTypePopupConfirmation to FinishDialog; Cancel clears the message and passes an
 * unconfirmed one. FinishDialog must be assigned before either command runs, since invoking a null
 * delegate throws.
 */
using Infrastructure.DialogServices;
using Infrastructure.Events;
using LogServices;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace RVSCockpit.ViewModels.Settings
{
    public class InstallTypePopUpViewmodel : BindableBase, IDialogAware
    {
        public const string MessageRegion = "InstallTypeMessageRegion";

        private LogServices.IRegistryService registry;
        /// <summary>
        /// Leaves the registry, the event aggregator, the commands and OnActivate unset; the design
        /// subclass below runs this constructor.
        /// </summary>
        public InstallTypePopUpViewmodel() { }
        private IEventAggregator ev;
        public InstallTypePopUpViewmodel(IRegistryService _reg, IEventAggregator _ev)
        {
            registry = _reg;
            ev = _ev;

            // The argument is cast directly, so any other type throws InvalidCastException.
            OnActivate = (rc) =>
            {
                var ntf = ((InstallTypePopupNotification)rc).Arg;
                FillCombobox(ntf);
            };
            CancelCommand = new RelayCommand(CancelClick);
            SaveCommand = new RelayCommand(SaveClick);

        }

        /// <summary>
        /// Recomputes IsSaveEnabled as a side effect and returns it. SimulatorPC needs a nonzero
        /// number and both names, ReychsVerwaltung only the Sassen name, and NotInitialized never
        /// enables; any other type keeps the previous value. Example: SimulatorPC with number 12, a
        /// Reychs name and an empty Sassen name gives false.
        /// </summary>
        private bool CanSaveExecute()
        {
            switch (SelectedInstallationType)
            {
                case InstallationTypeEnum.NotInitialized:
                    IsSaveEnabled = false;
                    break;
                case InstallationTypeEnum.SimulatorPC:
                    IsSaveEnabled = Reychsnummer != 0 && !string.IsNullOrEmpty(ReychsName) && !string.IsNullOrEmpty(SassenName);
                    break;
                case InstallationTypeEnum.ReychsVerwaltung:
                    IsSaveEnabled = !string.IsNullOrEmpty(SassenName);
                    break;
                default:
                    break;
            }
            return IsSaveEnabled;
        }

        #region Props
        private bool _IsSaveEnabled;

        public bool IsSaveEnabled
        {
            get => _IsSaveEnabled;
            set => SetProperty(ref _IsSaveEnabled, value);
        }

        private ObservableCollection<string> _InstallTypes;

        public ObservableCollection<string> InstallTypes
        {
            get => _InstallTypes;
            set => SetProperty(ref _InstallTypes, value);
        }

        /// <summary>
        /// Has no field of its own; the SelectedInstallationType setter raises its change
        /// notification.
        /// </summary>
        public string SelectedInstallType => SelectedInstallationType.ToString();

        private InstallationTypeEnum _SelectedInstallationType;
        public InstallationTypeEnum SelectedInstallationType
        {
            get => _SelectedInstallationType;
            set
            {
                if (SetProperty(ref _SelectedInstallationType, value))
                {
                    RaisePropertyChanged(nameof(SelectedInstallType));
                }
            }
        }

        private string _ReychsName;
        public string ReychsName
        {
            get => _ReychsName;
            set { if( SetProperty(ref _ReychsName, value))
                {
                    CanSaveExecute();
                } }
        }

        private int _Reychsnummer;
        public int Reychsnummer
        {
            get => _Reychsnummer;
            set
            {
                if (SetProperty(ref _Reychsnummer, value))
                {
                    CanSaveExecute();
                }
            }
        }

        private string _SassenName;

        public string SassenName
        {
            get => _SassenName;
            set
            {
                if (SetProperty(ref _SassenName, value))
                {
                    CanSaveExecute();
                }
            }
        }
        #endregion Props

        #region Commands

        public RelayCommand SaveCommand
        {
            get;
            protected set;
        }
        private void SaveClick()
        {
            // Only SimulatorPC requires the Reychs name, every type requires the Sassen name, and
            // the number is not checked here; after a warning the dialog stays open.
            if (SelectedInstallationType == InstallationTypeEnum.SimulatorPC && string.IsNullOrEmpty(ReychsName))
            {
                ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.Warning, "Der Reychsname darf nicht leer sein"));
                return;
            }
            if (string.IsNullOrEmpty(SassenName))
            {
                ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.Warning, "Der SassenName darf nicht leer sein"));
                return;
            }
            // The Sassen name is returned as Rittername, and the machine name is added.
            var res = new InstallTypePopupArg()
            {
                InstallType = SelectedInstallationType,
                Rittername = SassenName,
                ReychsName = ReychsName,
                Reychsnummer = Reychsnummer,
                SystemName = Environment.MachineName,
            };
            // Each confirmed save carries a freshly generated Guid.
            FinishDialog(new InstallTypePopupConfirmation { Confirmed = true, MyNewGuid = Guid.NewGuid(), Arg = res});

         }

        public RelayCommand CancelCommand
        {
            get;
            protected set;
        }
        private void CancelClick()
        {
            ev.GetEvent<SetMessageEvent>().Publish(new SetMessageEventArgs(InfoTypes.Clear, ""));
            // A cancel returns Guid.Empty and no argument.
            FinishDialog(new InstallTypePopupConfirmation { Confirmed = false, MyNewGuid = Guid.Empty, Arg = null });
        }
        #endregion Commands

        public Action<object> FinishDialog { get; set; }
        public Action<object> OnActivate { get; set; }

        protected void FillCombobox(InstallTypePopupArg arg)
        {
            // Enum.GetNames lists every member, NotInitialized included, ordered by underlying
            // value.
            var lst = Enum.GetNames(typeof(InstallationTypeEnum)).ToList();
            InstallTypes = new ObservableCollection<string>(lst);
            // The type is set before the fields so that each field setter, which calls
            // CanSaveExecute, evaluates against the loaded type; a field whose value does not
            // change triggers no recomputation, because SetProperty then returns false.
            SelectedInstallationType = registry.InstallationType;
            Reychsnummer = arg.Reychsnummer;
            ReychsName = arg.ReychsName;
            SassenName = arg.Rittername;
        }
    }

    /// <summary>
    /// Design-time data only: the parameterless base constructor runs, so no commands or services
    /// exist.
    /// </summary>
    public class InstallTypePopUpDesignVM : InstallTypePopUpViewmodel
    {
        public InstallTypePopUpDesignVM()
        {
            var lst = Enum.GetNames(typeof(InstallationTypeEnum)).ToList();
            InstallTypes = new ObservableCollection<string>(lst);
            SelectedInstallationType = InstallationTypeEnum.ReychsVerwaltung;
        }
    }

    public class InstallTypePopupConfirmation : IDialogConfirmation
    {
        public bool Confirmed { get; set; }
        public Guid MyNewGuid { get; set; }
        public InstallTypePopupArg Arg { get; set; }
    }

    public class InstallTypePopupNotification : IDialogNotification
    {
        public const string ViewName = "InstallTypePopUpView";
        public string Title { get; set; }
        public InstallTypePopupArg Arg { get; set; }
    }

    /// <summary>
    /// The same type carries the prefilled values in the notification and the entered values back
    /// in the confirmation.
    /// </summary>
    public class InstallTypePopupArg
    {
        public InstallationTypeEnum InstallType { get; set; }
        public string Rittername { get; set; }
        public int Reychsnummer { get; set; }
        public string ReychsName { get; set; }
        public string SystemName { get; set; }
    }
}
