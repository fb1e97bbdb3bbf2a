/*
 * Overlay view whose DataContext is a PopUpContainerViewmodel from the service locator; it
 * declares PopupContainerRegion, where popup views appear over a dimmed background.
 */
using Infrastructure.DialogServices.Viewmodels;
using System.Windows.Controls;
using Unity;

namespace Infrastructure.DialogServices.Views
{
    public partial class PopUpContainerView : UserControl
    {
        public PopUpContainerView()
        {
            InitializeComponent();

            var vm = CommonServiceLocator.ServiceLocator.Current.GetInstance<PopUpContainerViewmodel>();
            this.DataContext = vm;
        
   
        }

   
    }
}
