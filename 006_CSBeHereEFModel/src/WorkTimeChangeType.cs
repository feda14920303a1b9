namespace CSBeHereEFModel
{
    using System;
    
    /// <summary>
    /// How a work time change was made: a new presence (N) or a correction (F) in the edit dialog, a
    /// deletion in the web (NormalEdit) or the passes overview (change), a presence set or deleted in
    /// the mobile app.
    /// </summary>
    public enum WorkTimeChangeType : short
    {
        N = 1,
        F = 2,
        NormalEdit = 3,
        change = 4,
        PassPresenceSet = 5,
        PassPresenceDelete = 6
    }
}
