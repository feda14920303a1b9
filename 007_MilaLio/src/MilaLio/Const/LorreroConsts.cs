/*
 * Holds the activity category id used for Lorrero records.
 */
namespace MilaLio.Const
{
	public static class LorreroConsts
	{
		public const short actcatid_lorrero = 1;
	}
}
