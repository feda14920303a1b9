/*
 * Declares one integer constant for required-version checks.
 */
namespace Csbehere.commoncs
{
    public static class VersionConstants
    {
		public const int REQUIRED_VERSION = 154;
    }
}
