/*
 * Declares a generic enum tooltip helper whose GetEnumTooltip, as written, returns null for any
 * type arguments, so callers must handle a null list.
 */
using Infrastructure.Services;
using System.Collections.Generic;

namespace Infrastructure.Constants
{   
    public class EnumExtension
    {
        public static List<EnumTooltipProvider<T1>> GetEnumTooltip<T1, T2>()
        {
            
            List<EnumTooltipProvider<T1>> enumTooltips = new List<EnumTooltipProvider<T1>>();
            

            return null;
            
        }
    }


    
}
