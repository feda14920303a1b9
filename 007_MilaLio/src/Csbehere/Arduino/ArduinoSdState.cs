namespace Csbehere.Arduino
{
    /// <summary>
    /// The SD card bits of a heartbeat's type (HBTYPE_SDFAILED, HBTYPE_SDINITIALIZED).
    /// </summary>
    public enum ArduinoSdState : byte
    {
        None = 0,
        Failed = 0b100,
        Initialized = 0b1000,
    }
}
