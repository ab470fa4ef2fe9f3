/*
 * Holds a build timestamp string as a compile-time constant.
 */
namespace EliteLevels
{
    internal static class BuildInfo
    {
        internal const string Timestamp = "2026-11-24 22:03:36";
    }
}
