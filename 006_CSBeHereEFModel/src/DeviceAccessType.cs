/*
 * Short-backed codes for how a device grants access: none, weekly or advanced schedule.
 */
namespace CSBeHereEFModel
{
    using System;
    
    public enum DeviceAccessType : short
    {
        DeviceNoAccess = 0,
        DeviceWeekSchedule = 1,
        DeviceAdvSchedule = 2
    }
}
