/*
 * Base of the menu entries: a click navigates the main content region to NavigationTarget.
 */
using CommonServiceLocator;
using Infrastructure.DialogServices;
using Prism.Mvvm;
using Prism.Regions;
using System;

namespace Infrastructure
{
    public class MenuItemBase : BindableBase
    {
        private string _NavigationTarget;
        public string NavigationTarget
        {
            get => _NavigationTarget;
            set => SetProperty(ref _NavigationTarget, value);
        }

        private RelayCommand _NavigateCommand;
        /// <summary>
        /// The command is created on first read and reused afterwards.
        /// </summary>
        public RelayCommand NavigateCommand => _NavigateCommand ?? (_NavigateCommand = new RelayCommand(Navigate));

        private void Navigate()
        {
            // The region manager is looked up through the service locator at each click.
            // NavigationTarget is read as a relative Uri, so it must be set before the click; a
            // null throws.
            ServiceLocator.Current.GetInstance<IRegionManager>()
                .RequestNavigate(Infrastructure.Constants.RegionNameConstants.MainContentRegion, new Uri(NavigationTarget, UriKind.Relative));
        }
    }
}
