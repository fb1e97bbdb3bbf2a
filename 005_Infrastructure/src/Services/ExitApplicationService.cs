/*
 * Ends the program: tells every part through ExitAppEvent, so running work can stop, and then
 * shuts the WPF application down.
 */
using CommonServiceLocator;
using Infrastructure.Events;
using Prism.Events;
using System.Windows;

namespace Infrastructure.Services
{
    public static class ExitApplicationService
    {
        /// <summary>
        /// cancel is true when running downloads are to be cancelled, e.g. because an installer
        /// takes over.
        /// </summary>
        public static void ExitApplication(bool cancel)
        {
            if (ServiceLocator.IsLocationProviderSet)
                ServiceLocator.Current.TryResolve<IEventAggregator>()?.GetEvent<ExitAppEvent>().Publish(new ExitAppEventArgs { Cancel = cancel });
            Application.Current?.Shutdown();
        }
    }
}
