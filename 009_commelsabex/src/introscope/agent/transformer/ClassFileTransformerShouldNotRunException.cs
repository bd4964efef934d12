using System;

namespace com.melsabex.introscope.agent.transformer
{
	
	/// <summary> Thrown to indicate that a <code>ClassFileTransformer</code> should not transform a specified class.</summary>
	/// <seealso cref="ClassFileTransformer">
	/// </seealso>
	[Serializable]
	public class ClassFileTransformerShouldNotRunException:System.Exception
	{
		/// <summary>
		/// Kept for serialization compatibility; the runtime does not read it, but it identifies
		/// the exception's serialized form.
		/// </summary>
		private const long serialVersionUID = 8283933839500842358L;
		
		/// <summary> Constructs a <code>ClassFileTransformerShouldNotRunException</code> with no detail message.</summary>
		public ClassFileTransformerShouldNotRunException():base()
		{
		}
		
		/// <summary> Constructs a <code>ClassFileTransformerShouldNotRunException</code> with the
		/// specified detail message.
		/// 
		/// </summary>
		/// <param name="msg">the detail message.
		/// 
		/// </param>
		public ClassFileTransformerShouldNotRunException(System.String msg):base(msg)
		{
		}
	}
}
