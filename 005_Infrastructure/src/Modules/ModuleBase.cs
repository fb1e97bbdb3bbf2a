/*
 * Base of the program's Prism modules: gives each the program's log.
 */
using CommonServiceLocator;
using LogServices;
using Prism.Ioc;

namespace Infrastructure
{
    /// <summary>
    /// Derived modules hide these empty hooks with new.
    /// </summary>
    public class ModuleBase
    {
        protected ILogService log;

        public ModuleBase()
        {
            // The log stays null when no service locator is set or TryResolve yields nothing, so
            // derived modules must check it before writing.
            log = ServiceLocator.IsLocationProviderSet ? ServiceLocator.Current.TryResolve<ILogService>() : null;
        }

        public void Initialize()
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
