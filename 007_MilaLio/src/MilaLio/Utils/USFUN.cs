/*
 * Byte function codes 0x80 to 0x88, each written as a char escape cast to byte. RESP_RETCODE
 * repeats UCFUN's value 51.
 */
namespace MilaLio.Utils
{
	public static class USFUN
	{
		public const byte OPENDOOR = (byte)'\x80';
		public const byte GETPUBEEPROM = (byte)'\x81';
		public const byte SETPUBEEPROM = (byte)'\x82';
		public const byte GETOFFLINEAUTHDIGEST = (byte)'\x83';
		public const byte SETOFFLINEAUTH = (byte)'\x84';
		public const byte TIMESYNC = (byte)'\x85';
		public const byte GETSDSTATEEEPROM = (byte)'\x86';
		public const byte SETDOORINTERVALS = (byte)'\x87';
		public const byte GETOFFLINELOG = (byte)'\x88';

		public const byte RESP_RETCODE = 51; //'3'
	}
}
