/*
 * Authorization states of a presence; Invalid is the default value, zero.
 */
namespace MilaLio.Data
{
	public enum AuthState
	{
		Invalid,
		NotAuthorizable,
		NotAuthorized,
		Authorized
	}
}
