namespace com.melsabex.introscope.agent.trace.cas
{
	using com.melsabex.dotnetglue.java.lang;
	using com.melsabex.dotnetglue.java.util;
	using com.melsabex.introscope.agent.trace;
	
	
	
	/// <summary> Used to insert a CrossCorrelationStartTraceElement or CrossCorrelationEndTraceElement into the class nesting 
	/// This is designed to be used with a transaction element recording IStackElement only, which are acquired in the TransactionTracerCallback.
	/// </summary>
	public class ACrossCorrelationElement:AMixedTransactionElement, IStringRepresentable, IPlaceholderElement
	{
		
		private ITransactionElementProvider fProvider;
		private System.Object fComponentName;
		
		
		/// <summary>
		/// The key is kept only for display and may be null.
		/// </summary>
		public ACrossCorrelationElement(System.Object key, ITransactionElement parent, bool isStartTrace, ITransactionElementProvider provider):base(parent, isStartTrace)
		{
			fComponentName = key;
			
			fProvider = provider;
		}
		
		/* @see IStringRepresentable#getStringRepresentation() */
		public virtual System.String getStringRepresentation()
		{
			return "(CP" + (isStartTrace() ? "-S)" : "-E)") + (fComponentName == null ? "" : fComponentName.ToString());
		}
		
		/// <summary>
		/// Steps past the parent as well, to the grandparent; the parent must not be null.
		/// </summary>
		public override ITransactionElement getNextOnEndTransaction()
		{
			return getParent().getParent();
		}
		
		public virtual ITransactionElementProvider getProvider()
		{
			return fProvider;
		}
	}
}
