namespace MilaLio.Utils
{
	public static class Various
	{
		/// <summary>
		/// Changing this value changes the packet layout stored in EEPROM.
		/// </summary>
		public const byte WRAWDATALENGTH = 80; // delka pole rawdata ve strukture paketu ukladaneho v EEPROM, viz. A_SD_DATA
	}
}
