/*
 * Rewrites the bytes of one method, given its modeled class and method and an untyped context
 * callback.
 */
using System;
using IModeledClass = com.melsabex.util.classfile.IModeledClass;

namespace com.melsabex.introscope.agent.transformer
{
	
	
	public interface IMethodTransformer
	{
		sbyte[] transform(IModeledClass modeledClass, com.melsabex.util.classfile.IModeledMethod modeledMethod, sbyte[] methodBytes, Object contextCallback);
	}
}
