/*
 * Topmost, centred window for starting the companion program, bound to the view model passed to
 * its constructor, which it logs when a service locator is available. It can only be closed
 * through its own Close method, which the Cancel button uses. Any other attempt to close it, such
 * as the title bar button, is cancelled in Window_Closing.
 */
using System.Windows;
using CommonServiceLocator;
using LogServices;
using RVSCockpit.ViewModels.ModalDialogs;
using ComponentModel = System.ComponentModel;

namespace RVSCockpit.Views.ModalDialogs
{
    /// <summary>
    /// Interaktionslogik für StartRVS15View.xaml
    /// </summary>
    public partial class StartRVS15View : Window, IStartRVS15View
    {
        private ILogService log;
        /// <summary>
        /// Set to true only by this class's Close; Window_Closing lets the close proceed only when
        /// it is true.
        /// </summary>
        private bool RegularClose;

        public StartRVS15View(StartRVS15Viewmodel viewModel)
        {
            InitializeComponent();
            SizeToContent = SizeToContent.WidthAndHeight;
            // log stays null when no locator provider is set, which is why CancelUpdate_Click logs
            // with the null-conditional operator.
            if (ServiceLocator.IsLocationProviderSet)
            {
                log = ServiceLocator.Current.GetInstance<ILogService>();
                log.Information(LogItem.Create("{@StartRvs15Viewmodel}", viewModel));
            }
            this.DataContext = viewModel;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Topmost = true;
            this.ShowActivated = true;
            RegularClose = false;
        }


        private void CancelUpdate_Click(object sender, RoutedEventArgs e)
        {
            log?.Information(LogItem.Create("Cancel clicked"));
            this.Close();
        }

        /// <summary>
        /// Hides Window.Close rather than overriding it. A call through a StartRVS15View reference
        /// sets the flag, while a call through a plain Window reference goes straight to the base
        /// Close and is then cancelled.
        /// </summary>
        public new void Close()
        {
            RegularClose = true;
            base.Close();
        }

        private void Window_Closing(object sender, ComponentModel.CancelEventArgs e)
        {
            e.Cancel = false;
            if(!RegularClose)
            {
                e.Cancel = true;
            }
        }
    }
}
