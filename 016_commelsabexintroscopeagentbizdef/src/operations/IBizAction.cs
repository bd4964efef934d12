/*
 * A value-matching operation. It checks a value against a pattern, or checks a name and pattern
 * against a CaseSensitiveMap of parameters, under name and value case-sensitivity flags.
 */
using System;
using com.melsabex.introscope.agent.bizdef;
using com.melsabex.introscope.agent.bizdef.adt;
using com.melsabex.introscope.agent.bizdef.operations;

namespace com.melsabex.introscope.agent.bizdef.operations
{
	public interface IBizAction : IBizOperation
	{
		bool matches(BizDefEncapsulatedPattern pattern, String value_Renamed, bool caseSensitiveValue);

		bool matches(Object parameter, BizDefEncapsulatedPattern name, BizDefEncapsulatedPattern pattern, CaseSensitiveMap parameterMap, bool caseSensitiveName, bool caseSensitiveValue);
	}
}
