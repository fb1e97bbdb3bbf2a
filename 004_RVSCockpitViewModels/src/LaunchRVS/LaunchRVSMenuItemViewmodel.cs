/*
 * Menu item view model whose only setup is setting its NavigationTarget to "LaunchRVSView".
 */
using Infrastructure;
using Infrastructure.DialogServices;

namespace RVSCockpit.ViewModels.LaunchRVS
{
    public class LaunchRVSMenuItemViewmodel : MenuItemBase
    {
        /// <summary>
        /// Konstruktor: Setzt das Navigationsziel des Menüeintrags.
        /// </summary>
        public LaunchRVSMenuItemViewmodel()
        {
            NavigationTarget = "LaunchRVSView";
        }

    }
}
