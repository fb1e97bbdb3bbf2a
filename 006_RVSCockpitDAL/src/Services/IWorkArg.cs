/*
 * Marks the argument a progress worker runs with.
 */
namespace RVSCockpit.DAL.Services
{
    public interface IWorkArg
    {
    }
}
