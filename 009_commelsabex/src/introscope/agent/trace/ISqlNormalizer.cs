/*
 * Declares SQL normalization of a string, with a maximum length argument.
 */
namespace com.melsabex.introscope.agent.trace
{
    public interface ISqlNormalizer
	{
		string normalize(string sql, int maxLen);
	}
}
