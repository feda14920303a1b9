namespace MilaLio.Utils
{
	/// <summary>
	/// Concrete STATUSBYTE of message
	/// </summary>
	public enum MessageState
	{
		/// <summary>
		/// OK is 0. The other values name the check that failed.
		/// </summary>
		OK,
		BadLantavex,
		BadSource,
		BadLength,
		BadDigest
	}
}
