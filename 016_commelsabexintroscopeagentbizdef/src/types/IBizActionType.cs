/*
 * An action contract that works on plain strings and a raw MapGlue instead of encapsulated
 * patterns and a CaseSensitiveMap.
 */
using System;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.bizdef.types
{
	public interface IBizActionType : IBizOperation
	{
		bool matches(String pattern, String value_Renamed, bool caseSensitiveValue);

		bool matches(String name, String pattern, MapGlue parameterMap, bool caseSensitiveName, bool caseSensitiveValue);
	}
}
