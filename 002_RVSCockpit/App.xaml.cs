/*
 * The program's start: creates the log and the registry service and hands them to the
 * Bootstrapper, which builds the container, shows the Shell and initialises the cockpit.
 */
using LogServices;
using System.IO;
using System.Windows;

namespace RVSCockpit
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var registry = new RegistryService();
            var log = new LogService(Path.Combine(registry.BasePath, "log", "RVSCockpit.log"));
            new Bootstrapper(log, registry).Run();
        }
    }
}
