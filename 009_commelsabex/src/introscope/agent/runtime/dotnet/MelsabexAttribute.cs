/*
 * Defines a serializable marker attribute with no members that may be placed on classes and
 * methods.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;

namespace com.melsabex.introscope.agent.runtime.dotnet
{
	[AttributeUsage( AttributeTargets.Class | AttributeTargets.Method )]
	[Serializable]public class MelsabexAttribute : Attribute
	{
		public MelsabexAttribute(){}
	}
}
