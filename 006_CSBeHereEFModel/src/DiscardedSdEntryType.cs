/*
 * Short-backed code telling whether a discarded Sd entry was an authentication or a door state.
 */
namespace CSBeHereEFModel
{
    using System;
    
    public enum DiscardedSdEntryType : short
    {
        Authentication = 0,
        DoorState = 1
    }
}
