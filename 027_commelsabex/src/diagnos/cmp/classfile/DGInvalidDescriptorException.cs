namespace com.melsabex.diagnos.cmp.classfile
{
	using com.melsabex.util.text;
	using com.melsabex.diagnos.cmp.directives.parser;
	
	// DGInvalidDescriptorException is thrown by MethodDescriptor and its helpers.
	// It is used to notify any statement constructer that the text could not be
	// verified as being a valid method descriptor.
	public class DGInvalidDescriptorException:DGParserException
	{
		private const long serialVersionUID = -5619115010751585375L;
		private const System.String kInternalMessage = "An invalid method descriptor was supplied";
		
		/// <summary>
		/// The rejected descriptor text is passed to the localized message as its argument, while
		/// the internal message stays fixed.
		/// </summary>
		public DGInvalidDescriptorException(System.String invalidDescriptor):base(kInternalMessage, new FormattedLocalizableMessage("Diagnos_Parsing_Invalid_Method_Descriptor_Key", invalidDescriptor))
		{
		}
	}
}
