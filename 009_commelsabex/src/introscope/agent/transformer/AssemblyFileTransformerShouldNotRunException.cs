using System;

namespace com.melsabex.introscope.agent.transformer
{
	/// <summary> Thrown to indicate that a {@link AssemblyFileTransformer} should not transform assembly.</summary>
	/// <seealso cref="AssemblyFileTransformer"/>
	public class AssemblyFileTransformerShouldNotRunException:Exception
	{
		/// <summary> Constructs a <code>AssemblyFileTransformerShouldNotRunException</code> with no detail message.
		/// 
		/// </summary>
		public AssemblyFileTransformerShouldNotRunException()
		{

		}
		
		/// <summary> Constructs a <code>AssemblyFileTransformerShouldNotRunException</code> with the
		/// specified detail message.
		/// 
		/// </summary>
		/// <param name="msg">the detail message.
		/// 
		/// </param>
		public AssemblyFileTransformerShouldNotRunException(System.String msg):base(msg)
		{
		}
	}
}
