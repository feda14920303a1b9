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
