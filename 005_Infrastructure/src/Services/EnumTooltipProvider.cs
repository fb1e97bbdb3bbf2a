/*
 * One enum value together with the tooltip text shown for it.
 */
namespace Infrastructure.Services
{
    public class EnumTooltipProvider<T>
    {
        public T Value { get; set; }
        public string Tooltip { get; set; }
    }
}
