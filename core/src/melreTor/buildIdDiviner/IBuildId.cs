/*
 * Reports the build's identity as strings: a full build id, the platform and core commits, and the
 * build date.
 */
namespace core.melreTor.buildIdDiviner
{
    public interface IBuildId
    {
        string GetFullBuildIdString ();

        string GetPlatformCommit ();

        string GetCoreCommit ();

        string GetBuildDateString ();
    }
}
