/*
 * Error is 0, the default value; RVS15 is 1 and Probierstube is 2.
 */
namespace RVSCockpit.DAL.Services
{
    public enum Startmode
    {
        Error,
        RVS15,
        Probierstube,
        Produktion = RVS15,
    }
}
