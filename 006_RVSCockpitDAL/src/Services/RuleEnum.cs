/*
 * R0 is 0 and R2 to R9 are 2 to 9; no member has the value 1.
 */
namespace RVSCockpit.DAL.Services
{
    public enum RuleEnum
    {
        R0,
        R2 = 2,
        R3,
        R4,
        R5,
        R6,
        R7,
        R8,
        R9
    }
}
