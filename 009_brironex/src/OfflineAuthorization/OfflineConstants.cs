using System;

namespace csbeheresrv.OfflineAuthorization
{
    static class OfflineConstants
    {
        /// <summary>
        /// Controllers count time in seconds from here (local time).
        /// </summary>
        public static readonly DateTime ClockEpoch = new DateTime(2000, 1, 1);
    }
}
