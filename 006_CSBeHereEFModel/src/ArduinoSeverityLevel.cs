namespace CSBeHereEFModel
{
    using System;
    
    public enum ArduinoSeverityLevel : short
    {
        Info = 0,
        Warning = 1,
        Error = 2
    }
}
