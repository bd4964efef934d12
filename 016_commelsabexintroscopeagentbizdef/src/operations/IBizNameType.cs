/*
 * A name-matching operation that returns a list of matched values from a CaseSensitiveMap, or
 * null; BizUndefinedOperation returns its sentinel list instead.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.bizdef.adt;
using com.melsabex.introscope.agent.bizdef.operations;
using com.melsabex.introscope.agent.bizdef.types;

namespace com.melsabex.introscope.agent.bizdef.operations
{
	public interface IBizNameType : IBizOperation
	{
		ListGlue matches(BizDefEncapsulatedPattern name, CaseSensitiveMap parameterMap, bool caseSensitivity, bool valueSensitivity);
	}
}
