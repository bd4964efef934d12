/*
 * Returns, through one method, the array of types the repository reports.
 */
using System;

namespace com.melsabex.introscope.agent.transformer.dynamic
{
	public interface IRedefinedClassRepository
	{
		Type[] getAllClassInVM();
	}
}
