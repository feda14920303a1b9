/*
 * Three team shift models stored as short from 1; default 0 matches none.
 */
namespace CSBeHereEFModel
{
    using System;
    
    public enum TeamShiftModel : short
    {
        Constant = 1,
        Weekly = 2,
        Advanced = 3
    }
}
