/*
 * Application names for the server and the client, plus an older name shared by both.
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
