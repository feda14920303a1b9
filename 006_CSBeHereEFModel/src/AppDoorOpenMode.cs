namespace CSBeHereEFModel
{
    using System;
    
    public enum AppDoorOpenMode : short
    {
        AllAvailableAlphabetically = 0,
        ManualListOnly = 1
    }
}
