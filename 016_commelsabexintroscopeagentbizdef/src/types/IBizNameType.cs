/*
 * A name check on a raw MapGlue that answers only true or false.
 */
using System;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.bizdef.types
{
	public interface IBizNameType : IBizOperation
	{
		bool matches(String name, MapGlue parameterMap, bool caseSensitivity);
	}
}
