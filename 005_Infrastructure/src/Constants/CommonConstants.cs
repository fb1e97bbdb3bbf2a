/*
 * Exposes a design-mode flag that is fixed at false for every caller.
 */
namespace Infrastructure.Constants
{
    public class CommonConstants
    {
        public static bool IsDesignMode => false;
    }
}
