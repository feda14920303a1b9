/*
 * Three sub-item access levels stored as short; default 0 is FullAccess.
 */
namespace CSBeHereEFModel
{
    using System;
    
    public enum SubItemAccessType : short
    {
        FullAccess = 0,
        OnlySelected = 1,
        SubItemNoAccess = 2
    }
}
