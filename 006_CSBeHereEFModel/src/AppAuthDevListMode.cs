namespace CSBeHereEFModel
{
    using System;
    
    public enum AppAuthDevListMode : short
    {
        AllAvailableAlphabetically = 0,
        ManualListOnly = 1
    }
}
