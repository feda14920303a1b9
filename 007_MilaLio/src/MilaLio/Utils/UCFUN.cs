/*
 * Byte function codes from 48 to 60 with 51 left out of the sequence. Value 51 is held apart as
 * RESP_RETCODE, the same value USFUN uses.
 */
namespace MilaLio.Utils
{
	public static class UCFUN
	{
		public const byte HEARTBEAT = 48;
		public const byte CHIPONWIEGAND26 = 49;
		public const byte SYNCTIMEREQ = 50;
		public const byte CORRUPTEDCHIP = 52;
		public const byte DOORSTATE = 53;
		public const byte FAULT = 54;
		public const byte CHIPONVIS = 55;
		public const byte CHIPONWIEGANDFULL = 56;
		public const byte CHIPONWIEGANDFULLWACT = 57;
		public const byte CHIPONWIEGAND26_RAW = 58;
		public const byte CHIPONWIEGANDFULL_W_ACT_RAW = 59;
		public const byte CORRUPTEDCHIP_RAW = 60;

		public const byte RESP_RETCODE = 51;
	}
}
