/*
 * Holds the build number as a fixed string.
 */
namespace TelneDor.Core
{
    public static class BuildInfo
    {
        public static readonly string BuildNumber = "1";
    }
}
