/*
 * A named parameter of some IBizParameterType, readable as one value, as a value for a key, or as
 * its whole CaseSensitiveMap of values.
 */
using System;
using com.melsabex.introscope.agent.bizdef.adt;

namespace com.melsabex.introscope.agent.bizdef
{
	public interface IBizParameter
	{
		String getName();

		IBizParameterType getType();

		String getValue();

		String getValue(String key);

		CaseSensitiveMap getValues();
	}
}
