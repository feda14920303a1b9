/*
 * Holds three fixed application-name strings, an old shared one plus separate server and client
 * names.
 */
namespace MilaLio.Const
{
    public static class SqlConstants
    {
        public const string CSBeHereApplicationName_Old_ServerOrClient = "CSBeHere";
        public const string CSBeHereApplicationName_Server = "CSBeHere server";
        public const string CSBeHereApplicationName_Client = "CSBeHere client";
    }
}
