/*
 * Design-time settings view model whose VmList holds one AppSettingsDesignVM, giving the designer
 * a sub-page to show.
 */
using System.Collections.ObjectModel;

using Prism.Mvvm;

namespace RVSCockpit.ViewModels.Settings
{
    public class SettingsDesignVM : AppSettingsViewmodel
    {
        public SettingsDesignVM()
        {
            VmList = new ObservableCollection<BindableBase>()
			{
                new AppSettingsDesignVM()
            };
        }

        public ObservableCollection<BindableBase> VmList { get; set; }

    }
}
