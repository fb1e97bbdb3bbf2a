/*
 * Holds a converter class whose constructor accepts a Type without storing it, plus a nested
 * two-member UpdateImportance enum tagged with that converter.
 */
using System;
using System.ComponentModel;

namespace Infrastructure.Constants
{   
    public class LocalizedEnumConverter
    {
        

        public LocalizedEnumConverter(Type type)
        {
           
        }

        [TypeConverter(typeof(LocalizedEnumConverter))]
        public enum UpdateImportance
        {
            Recommended, Mandatory, NoUpdateAvailable
        }
    }
}
