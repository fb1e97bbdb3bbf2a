/*
 * Bindable state for a download progress display: percent, speed and remaining time as
 * preformatted strings, plus a numeric progress value and two flags. Every setter goes through
 * SetProperty, so bindings are notified only when a value actually changes. Nothing in the class
 * computes these values, so whoever drives the download must set them.
 */
using Prism.Mvvm;

namespace RVSCockpit.ViewModels.Services
{
    public class DownloadViewModel : BindableBase
    {
        #region [Subscriptions]

        #endregion

        #region [Fields]

        private string _Prozent;
        private string _Speed;
        private string _RemainingTime;
        private bool _IsIndeterminate;
        private double _Progress;
        private bool _IsProgressVisible;

        #endregion

        #region [Commands]

        #endregion

        #region [Constructors]

        public DownloadViewModel()
        {

        }

        #endregion

        #region [Events]

        #endregion

        #region [Properties]

        /// <summary>
        /// Already formatted text, while Progress holds the numeric value separately.
        /// </summary>
        public string Prozent
        {
            get { return _Prozent; }
            set { SetProperty(ref _Prozent, value); }
        }

        public string Speed
        {
            get { return _Speed; }
            set { SetProperty(ref _Speed, value); }
        }

        public string RemainingTime
        {
            get { return _RemainingTime; }
            set { SetProperty(ref _RemainingTime, value); }
        }

        public bool IsIndeterminate
        {
            get { return _IsIndeterminate; }
            set { SetProperty(ref _IsIndeterminate, value); }
        }

        public double Progress
        {
            get { return _Progress; }
            // Caps progress at 100, so 130 is stored as 100; values below zero pass through
            // unchanged.
            set { SetProperty(ref _Progress, value > 100 ? 100 : value); }
        }
        public bool IsProgressVisible
        {
            get { return _IsProgressVisible; }
            set { SetProperty(ref _IsProgressVisible, value); }
        }

        #endregion

    }
}
