namespace MilaLio.CommonControls {
	/// <summary>
	/// The header is fixed at construction, and subclasses read it directly.
	/// </summary>
	public abstract class ColumnDefLib {
		protected string header;

		/// <summary>
		/// není-li zadáno, pro harmonogram má hodnotu 10000, která znamená, že se generuje až od 11,
		/// od >2050 => harmonogram/rozvrh
		/// </summary>
		public int? index { get; set; }

		protected ColumnDefLib(string aheader) {
			header = aheader;
		}
	}
}
