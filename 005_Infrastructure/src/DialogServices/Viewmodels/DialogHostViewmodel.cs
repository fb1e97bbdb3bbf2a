/*
 * Holds the UserControl shown in the dialog host; SetProperty raises change notification, so
 * assigning Container replaces the displayed view.
 */
using Prism.Mvvm;
using System.Windows.Controls;

namespace Infrastructure.DialogServices.Viewmodels
{
    public class DialogHostViewmodel : BindableBase
    {

        UserControl container;
        public DialogHostViewmodel()
        {
            
        }

        public UserControl Container
        {
            get { return container; }
            set { SetProperty(ref container, value); }
        }
    }
}
