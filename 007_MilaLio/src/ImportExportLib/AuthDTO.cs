/*
 * Carries one authentication record as plain settable properties of IAuthentication, with no logic
 * of its own; the device ID is the only nullable number.
 */
using System;

namespace ImportExportLib
{
	public class AuthDTO : IAuthentication
	{
		public string PersonID { get; set; }
		public string PersonType { get; set; }
		public int AuthenticationID { get; set; }
		public string GatewayID { get; set; }
		public DateTime Time { get; set; }
		public bool IsEntry { get; set; }
		public int? AuthentDeviceID { get; set; }
	}
}
