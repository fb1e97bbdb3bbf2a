/*
 * Prism module for the data access layer. Its OnInitialized only writes a "DAL" log entry through
 * the inherited log, and RegisterTypes registers nothing.
 */
using LogServices;
using Prism.Ioc;
using Prism.Modularity;
using Infrastructure;


namespace RVSCockpit.DAL
{
    /// <summary>
    /// IModule is listed again here, so Prism's calls through IModule reach the methods declared in
    /// this class.
    /// </summary>
    public class DALModule : ModuleBase, IModule
    {
        public DALModule() : base()
        {

        }


        public new void Initialize()
        {
            log.Information(LogItem.Create("DAL"));
        }

        public new void OnInitialized(IContainerProvider containerProvider)
        {
            this.Initialize();
        }

        public new void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
