/*
 * Enums for splitting a day into a whole day or one of its halves.
 */
namespace MilaLio.Const
{
	public enum DayFraction
	{
		FullDay = 0,
		FirstHalf = 1,
		SecondHalf = 2
	}

	public enum DayPart { FirstHalf = 0, SecondHalf = 1 }
}
