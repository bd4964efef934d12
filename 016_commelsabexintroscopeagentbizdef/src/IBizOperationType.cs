/*
 * Identifies a kind of operation by a string type name.
 */
using System;

namespace com.melsabex.introscope.agent.bizdef
{
	public interface IBizOperationType
	{
		String getType();
	}
}
