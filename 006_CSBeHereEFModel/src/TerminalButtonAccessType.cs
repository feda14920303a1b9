/*
 * Three terminal button access kinds stored as short; default 0 is ButtonNoAccess.
 */
namespace CSBeHereEFModel
{
    using System;
    
    public enum TerminalButtonAccessType : short
    {
        ButtonNoAccess = 0,
        ButtonWeekSchedule = 1,
        ButtonAdvSchedule = 2
    }
}
