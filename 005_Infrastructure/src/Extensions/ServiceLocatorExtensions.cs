/*
 * Service-locator lookup that answers null instead of throwing when nothing is registered.
 */

namespace CommonServiceLocator
{
    public static class ServiceLocatorExtensions
    {
        public static T TryResolve<T>(this IServiceLocator locator) where T : class
        {
            try
            {
                return locator.GetInstance<T>();
            }
            catch (ActivationException)
            {
                return null;
            }
        }
    }
}
