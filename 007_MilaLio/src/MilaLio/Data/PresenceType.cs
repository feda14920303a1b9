/*
 * Presence kinds numbered as powers of two, with Unknown as zero.
 */
namespace MilaLio.Data
{
	public enum PresenceType
	{
		Unknown = 0,
		HW = 1,
		SW = 2,
		Edited = 4,
		Block = 8
	}
}
