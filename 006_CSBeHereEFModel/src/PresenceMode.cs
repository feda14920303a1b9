namespace CSBeHereEFModel
{
    using System;
    
    /// <summary>
    /// How time spent on an activity counts. PresenceMode is the mode of a presence without activity.
    /// </summary>
    public enum PresenceMode : short
    {
        PresenceMode = 0,
        Normal = 1,
        Level1active = 2,
        NonRelevant = 3,
        Substitute = 4,
        Vacation = 5,
        Registered = 6
    }
}
