/*
 * Identifies a kind of parameter, such as URL or PATH in KBizConstants, by string.
 */
using System;

namespace com.melsabex.introscope.agent.bizdef
{
	public interface IBizParameterType
	{
		String getType();
	}
}
