/*
 * Describes one authentication event: the person, the gateway and device, the time, and whether it
 * was an entry.
 */
using System;

namespace ImportExportLib {
	public interface IAuthentication {
		string PersonID { get; set; }
		string PersonType { get; set; }
		int AuthenticationID { get; set; }
		string GatewayID { get; set; }
		DateTime Time { get; set; }
		bool IsEntry { get; set; }
		int? AuthentDeviceID { get; set; }
	}
}
