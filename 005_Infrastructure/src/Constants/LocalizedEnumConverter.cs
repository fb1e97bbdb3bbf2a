/*
 * Holds the enum type converter, which a type descriptor or binding builds with the enum's type,
 * plus a nested UpdateImportance enum tagged with that converter.
 */
using System;
using System.ComponentModel;

namespace Infrastructure.Constants
{   
    public class LocalizedEnumConverter : EnumConverter
    {
        

        public LocalizedEnumConverter(Type type) : base(type)
        {
           
        }

        [TypeConverter(typeof(LocalizedEnumConverter))]
        public enum UpdateImportance
        {
            Recommended, Mandatory, NoUpdateAvailable
        }
    }
}
