/*
 * Holds the polling settings that FileDataSourceConfig fills from property elements and passes to
 * FileSystemMonitor. The field initializers are the values used when a property is absent, and
 * useDigest holds one of the three USE_DIGEST constants.
 */
namespace com.melsabex.rave.agent.ds.file
{
    public sealed class FileDataSourceConfigProps
   {
       public const int USE_DIGEST_AS_NEEDED = 0;
       public const int USE_DIGEST_ALWAYS = 1;
       public const int USE_DIGEST_NEVER = 2;

       internal bool explodeArchiveFiles;
       internal int useDigest = USE_DIGEST_AS_NEEDED;
       internal int maxFileSizeToUpload = 50 * 1024;
       internal int delayBetweenIterations = 3;
       internal int filesPerIteration = 5;
       internal int delayBetweenArchiveIterations = 10;
       internal int filesPerArchiveIteration = 1;
    }
}
