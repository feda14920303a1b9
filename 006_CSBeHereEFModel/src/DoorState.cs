/*
 * Short-backed door state where zero, the default enum value, means closed.
 */
namespace CSBeHereEFModel
{
    using System;
    
    public enum DoorState : short
    {
        Closed = 0,
        Open = 1
    }
}
