/*
 * WPF view whose DataContext is a DialogHostViewmodel resolved from the service locator; its inner
 * control displays whatever UserControl the Container property holds.
 */
using Infrastructure.DialogServices.Viewmodels;
using System.Windows.Controls;
using Unity;

namespace Infrastructure.DialogServices.Views
{
    public partial class DialogHostView : UserControl
    {
        public DialogHostView()
        {
            InitializeComponent();



            var vm = CommonServiceLocator.ServiceLocator.Current.GetInstance<DialogHostViewmodel>();
            this.DataContext = vm;
        }


     
    }
}
