/*
 * Authorization evaluation states, with NotEvaluated as the default zero value.
 */
namespace MilaLio.Utils
{
	public enum AuthorizationState
	{
		NotEvaluated,
		NotToAuthorize,
		NotAuthorized,
		Authorized
	}
}
