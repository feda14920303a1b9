using DC;

namespace CSBeHereEFModel
{
	public class roleandacint
	{
		public int acint { get; set; }
		public role role { get; set; }
	}

	public static class AuthTypeExt
	{
		/// <summary>
		/// True only for the four SW_Card values. A new SW card type must be added here or it will
		/// not be recognised.
		/// </summary>
		public static bool IsSW(this AuthType at)
		{
			return at == AuthType.SW_Card || at == AuthType.SW_Card_Manual || at == AuthType.SW_Card_Offline || at == AuthType.SW_Card_Start_Of_System;
		}
	}

	public static class PresenceModeExt
	{
		/// <summary>
		/// The time counts as worked: work, substitutes (doctor...) and vacation.
		/// </summary>
		public static bool ToBeIncluded(this PresenceMode pm)
		{
			return pm == PresenceMode.PresenceMode || pm == PresenceMode.Normal || pm == PresenceMode.Level1active || pm == PresenceMode.Substitute || pm == PresenceMode.Vacation;
		}

		/// <summary>
		/// The time counts as worked or is at least recorded (sickness...).
		/// </summary>
		public static bool ToBeProcessed(this PresenceMode pm)
		{
			return pm.ToBeIncluded() || pm == PresenceMode.Registered;
		}

		public static bool ReportDays(this PresenceMode pm)
		{
			return pm == PresenceMode.Vacation;
		}

		/// <summary>
		/// The activity gets a column of its own in the month overviews.
		/// </summary>
		public static bool ReportIndividually(this PresenceMode pm)
		{
			return pm == PresenceMode.Substitute || pm == PresenceMode.Vacation || pm == PresenceMode.Registered;
		}

		/// <summary>
		/// Its column is shown even in a month nobody used the activity.
		/// </summary>
		public static bool IsAlways(this PresenceMode pm)
		{
			return pm == PresenceMode.Vacation;
		}
	}

	/// <summary>
	/// Shared metadata for named entities. The display label is "Název", and name must not be null,
	/// though an empty string is accepted.
	/// </summary>
	internal class namedMetadataBase
	{
		[System.ComponentModel.DataAnnotations.Display(Name = "Název")]
		[System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings=true)]
		public string name;
	}
}
