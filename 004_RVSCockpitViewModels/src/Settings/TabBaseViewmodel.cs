/*
 * Base for the tab view models, giving them a Header text that raises change notification only
 * when its value changes.
 */
using Prism.Mvvm;

namespace RVSCockpit.ViewModels.Settings
{
    public class TabBaseViewmodel : BindableBase
    {
        private string header;

        public TabBaseViewmodel() { }

        public string Header {
            get { return header; }
            set { SetProperty(ref header, value); }
        }

    }
}
