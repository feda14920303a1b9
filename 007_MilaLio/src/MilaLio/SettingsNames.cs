/*
 * Key names for stored application settings, here the notification persons list.
 */
namespace MilaLio
{
	public static class SettingsNames
	{
		public const string NotificationPersons = "NotificationPersons";
	}
}
