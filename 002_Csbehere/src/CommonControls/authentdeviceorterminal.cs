/*
 * Wraps an authentication device, a terminal, or neither in one read-only value that gives a
 * display name and value equality based on the wrapped entity. NoDevice is never assigned, so it
 * holds the default value with both sides null.
 */
using CSBeHereEFModel;


namespace Csbehere.CommonControls
{
	public readonly struct authentdeviceorterminal
	{
		public static authentdeviceorterminal NoDevice;

		public authentdevice dev {get;}
		public terminal ter {get;}
		public authentdeviceorterminal(authentdevice adev)
		{
			dev = adev;
			ter = null;
		} 
		public authentdeviceorterminal(terminal ater)
		{
			dev = null;
			ter = ater;
		}

		public string name
		{
			get
			{
				if (dev != null) return dev.name;
				if (ter != null) return ter.name;
				return "Bez zařízení";
			}
		}

		public override bool Equals(object obj)
		{
			if (!(obj is authentdeviceorterminal adot)) return false;
			// A device compares only with another device by key, and a terminal only with a
			// terminal. Two empty values, such as NoDevice, are equal.
			if (dev != null) return adot.dev != null && dev.KeyEquals(adot.dev);
			if (ter != null) return adot.ter != null && ter.KeyEquals(adot.ter);
			return adot.dev == null && adot.ter == null;
		}
 
		public override int GetHashCode()
		{
			unchecked
			{
				int hashCode = 422084956;
				// A missing device or terminal adds -1 in place of its id, so empty values all
				// share one hash.
				hashCode = hashCode * -1521134295 + (dev?.authentdeviceid??-1);
				hashCode = hashCode * -1521134295 + (ter?.terminalid??-1);
				return hashCode;
			}
		}
	}
}
