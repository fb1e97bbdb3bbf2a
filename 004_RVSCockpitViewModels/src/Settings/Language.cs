/*
 * Pairs a display name with its culture for language selection.
 */
using System.Globalization;

namespace RVSCockpit.ViewModels.Settings
{
    public class Language
    {
        public string DisplayName { get; set; }

        public CultureInfo CultureInfo { get; set; }
    }
}
