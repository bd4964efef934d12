/*
 * Marks a method as an extension method, once per method, not inherited.
 */
using System;

namespace System.Runtime.CompilerServices 
{
	[AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
	public class ExtensionAttribute : Attribute 
	{
	}
}
