namespace MilaLio.Modules
{
	/// <summary>
	/// Typ vyplnění neplacené nepřítomnosti, provádí se zvlášť pro FullDay i DayPart
	/// </summary>
	public enum VacationType
	{
		/// <summary>
		/// vyplnit celý den / nepřítomnost
		/// </summary>
		FullDay,
		/// <summary>
		/// vyplnit část dne / služba mimo pracoviště
		/// </summary>
		DayPart,
		/// <summary>
		/// nepřítomnost na více dní
		/// </summary>
		ManyDays
	}
}
