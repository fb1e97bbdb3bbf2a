/*
 * View model of the popup overlay. IsPopupVisible drives the overlay's visibility and OnActivate
 * shows it. CancelCommand hides it and reports Confirmed = false through FinishDialog when one has
 * been assigned.
 */
using System;
using Prism;
using Prism.Mvvm;

namespace Infrastructure.DialogServices.Viewmodels
{
    public class PopUpContainerDesignVM:PopUpContainerViewmodel
    {
        public PopUpContainerDesignVM()
        {

        }
    }

    public class PopUpContainerViewmodel : BindableBase, IDialogAware
    {

        #region Fields

        private bool isPopupVisible;



        #endregion // Fields

        #region Constructor

        public PopUpContainerViewmodel()
        {
            IsPopupVisible = false;
            CancelCommand = new RelayCommand(ClosePopupClick);
            // Assigned here because ShowPopup calls OnActivate on this view model with null; the
            // argument is ignored.
            OnActivate = OnActivateCall;
        }

        private void OnActivateCall(object obj)
        {
            IsPopupVisible = true;
        }

        #endregion // Constructor

        #region Properties

        /// <summary> 
        /// Gets / sets the flag indicating whether the popup is currently visible. 
        /// </summary> 
        public bool IsPopupVisible
        {
            get { return isPopupVisible; }
            set { SetProperty(ref isPopupVisible,value); }
        }


        #endregion // Properties
        public object Container
        {
            get { return _Container; }
            set { SetProperty(ref _Container, value); }
        }

        #region Actions

        /// <summary> 
        /// Method which closes the popup when the user 
        /// clicks the popup background or the popup close button. 
        /// </summary> 
        private void ClosePopupClick()
        {
            IsPopupVisible = false;
            // With no FinishDialog assigned, the popup is only hidden and nobody is notified.
            FinishDialog?.Invoke(new DialogConfirmation() { Confirmed = false });
        }

        #endregion // Actions


        #region ICommand Properties


        /// <summary>
        /// Bound to the button that fills the overlay behind the popup, so a click outside the
        /// popup cancels it.
        /// </summary>
        public RelayCommand CancelCommand { get; private set; }

    

        #endregion // ICommand Properties

        object _Container;
        public Action<object> FinishDialog { get; set; } 


        public Action<object> OnActivate { get; set; }
    }
}
