/*
 * Plain data record for one credited component: its name, authors, short description and license
 * address.
 */
using System;

namespace RVSCockpit.ViewModels.Settings
{
    public class Contribution
    {
        public string ProductName { get; set; }

        public string Authors { get; set; }

        public string Description { get; set; }

        public Uri LicenseLink { get; set; }
    }
}
