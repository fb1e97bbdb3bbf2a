/*
 * Event data carrying one network availability flag, set once in the constructor and read through
 * IsAvailable.
 */
using System;

namespace RVSCockpit.DAL.WebServices
{
    public class NetworkStatusChangedArgs : EventArgs
    {
        private readonly bool isAvailable;

        public NetworkStatusChangedArgs(bool  isAvailable)
        {
            this.isAvailable = isAvailable;
        }
        public bool IsAvailable => isAvailable;

    }
}
