/*
 * Holds the bindable state of a start-progress dialog: title, header text, cancel button text,
 * progress-bar mode, and the visibility or enabled flags for the cancel, finish and start
 * elements. Each property goes through SetProperty, so the view updates whenever a new value is
 * assigned. The finish and cancel commands are created on first read and only write a log entry;
 * they change no property. The injected constructor stores the log, event and settings services
 * and switches the progress bar to indeterminate.
 */
namespace RVSCockpit.ViewModels.ModalDialogs
{
    using Prism.Events;
    using Prism.Mvvm;
    using Prism.Regions;

    using Infrastructure.DialogServices;
    using Infrastructure.Events;

    using SettingsService.Interfaces;

    using RVSCockpit.DAL.Services;
    using RVSCockpit.Models;
    using Infrastructure.Constants;
    using LogServices;

    /// <summary>
    /// Haltet alle Daten die ich für: "starte RVS 1.05" brauche
    /// </summary>
    public class StartRVS15Viewmodel : BindableBase
    {
        ILogService log;
        IEventAggregator ev;
        ISettingsManager settings;

        /// <summary>
        /// The parameterless constructor sets no services and leaves IsIndeterminate false; the
        /// design-time subclass sets its own values on top of it.
        /// </summary>
        public StartRVS15Viewmodel()
        {

        }
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="_log"></param>
        /// <param name="_ev"></param>
        /// <param name="sett"></param>
        public StartRVS15Viewmodel(ILogService _log, IEventAggregator _ev, ISettingsManager sett)
        {
            log = _log;
            ev = _ev;
            settings = sett;
            // Every injected instance starts with an indeterminate progress bar.
            IsIndeterminate = true;
        }

        /// <summary>
        /// Schaltet den ProgressBalken auf indeterminate
        /// </summary>
        bool _IsIndeterminate;
        public bool IsIndeterminate { get => _IsIndeterminate; set => SetProperty(ref _IsIndeterminate, value); }

        /// <summary>
        /// Der Titel im Modal-Dialogfenster
        /// </summary>
        string _Title;
        public string Title { get => _Title; set => SetProperty(ref _Title, value); }
        /// <summary>
        /// Der Text auf dem Abbruch Button
        /// </summary>
        string _CancelButtonText;
        public string CancelButtonText { get => _CancelButtonText; set => SetProperty(ref _CancelButtonText, value); }

        /// <summary>
        /// Enable/Disable der Buttons Cancel/Finish
        /// </summary>
        bool _IsCancelButtonVisible;
        /// <summary>
        /// Backing fields for the three flags below. SetProperty raises PropertyChanged only when
        /// the value really changes.
        /// </summary>
        bool _IsFinishButtonVisible;
        bool _IsStartEnabled;
        public bool IsCancelButtonVisible { get => _IsCancelButtonVisible; set => SetProperty(ref _IsCancelButtonVisible, value); }
        public bool IsFinishButtonVisible { get => _IsFinishButtonVisible; set => SetProperty(ref _IsFinishButtonVisible, value); }
        public bool IsStartEnabled { get => _IsStartEnabled; set => SetProperty(ref _IsStartEnabled, value); }

        /// <summary>
        /// Steuert die Untersteitelung: Starte RVS 1.05 (3 mal ...)
        /// </summary>
        bool _IsStartVisible;
        public bool IsStartVisible { get => _IsStartVisible; set => SetProperty(ref _IsStartVisible, value); }

        /// <summary>
        /// Einblenden was im RVS 1.05 Starten irgendwann mal passiert ist
        /// </summary>
        string _HeaderText;
        public string HeaderText { get => _HeaderText; set => SetProperty(ref _HeaderText, value); }

        RelayCommand _FinishCommand;
        public RelayCommand FinishCommand
        {
            get
            {
                // The command is built on first access and cached, so every binding gets the same
                // instance.
                _FinishCommand = _FinishCommand ?? new RelayCommand(FinishClick);
                return _FinishCommand;
            }
        }

        private void FinishClick()
        {
            // Only writes a log entry; no property or dialog state changes here.
            log.Information("Finished");
        }

        RelayCommand _CancelCommand;
        public RelayCommand CancelCommand
        {
            get
            {
                // Built lazily and cached in the same way as FinishCommand.
                _CancelCommand = _CancelCommand ?? new RelayCommand(CancelClick);
                return _CancelCommand;
            }
        }

        private void CancelClick()
        {
            log.Information("Cancelled");
        }
    }
}
