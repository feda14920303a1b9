namespace Csbehere.Utils
{
    public static class DesktopUtils
    {
        /// <summary>
        /// How a key's binary data is shown.
        /// </summary>
        public enum KeyBinaryDisplayType { Hex, Decimal }
    }
}
