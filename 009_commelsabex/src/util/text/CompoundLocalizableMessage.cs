namespace com.melsabex.util.text
{
using EnumerationGlue = com.melsabex.dotnetglue.java.util.EnumerationGlue;
using VectorGlue = com.melsabex.dotnetglue.java.util.VectorGlue;


/// <description>    Implements a simple compound localizable message.  Very useful
/// for nesting <code>ILocalizableMessage</code>s.  Add the localizable message
/// parts using the various addLocalizableMessagePart methods, then getLocalized
/// Message() for a string containing the constituent parts in the added order.
/// </description>
public class CompoundLocalizableMessage : ILocalizableMessage
	, com.melsabex.dotnetglue.java.io.SerializableGlue
{
		/// <summary>
		/// Fixed serial version keeps serialized instances readable while the field layout stays
		/// the same.
		/// </summary>
		private const long serialVersionUID = - 485914207873119615L; 
	/// <summary> The Vector where all the localizable message parts are stored</summary>
		private VectorGlue fLocalizeableMessageParts;
	
	/// <summary> Creates an empty compound localizable message.  Use addLocalizableMessage-
	/// Part to add more localizable message parts to this compound message.
	/// </summary>
	public CompoundLocalizableMessage()
	{
		// Every constructor chains here, so the part list is never null and an empty message
		// localizes to an empty string.
		fLocalizeableMessageParts = new VectorGlue();
	}
	
	
	/// <summary> Makes a compound localizable message from the given localizable message,
	/// delegates the message's getLocalizedMessage method.
	/// </summary>
	/// <param name="localizableMessagePart">the localizable message part 
	/// </param>
	public CompoundLocalizableMessage(ILocalizableMessage localizableMessagePart):this()
	{
		addLocalizableMessagePart(localizableMessagePart);
	}
	
	/// <summary> Makes a compound localizable message from the given localizable message,
	/// delegates the message's getLocalizedMessage method.
	/// </summary>
	/// <param name="localizableMessagePart1">the localizable message part 1
	/// </param>
	/// <param name="localizableMessagePart2">the localizable message part 2
	/// </param>
	public CompoundLocalizableMessage(ILocalizableMessage localizableMessagePart1, ILocalizableMessage localizableMessagePart2):this()
	{
		addLocalizableMessagePart(localizableMessagePart1);
		addLocalizableMessagePart(localizableMessagePart2);
	}
	
	/// <summary> Makes a compound localizable message from the given localizable messages,
	/// delegates the messages' getLocalizedMessage methods.
	/// </summary>
	/// <param name="localizableMessagePart1">the localizable message part 1
	/// </param>
	/// <param name="localizableMessagePart2">the localizable message part 2
	/// </param>
	/// <param name="localizableMessagePart3">the localizable message part 3
	/// </param>
	public CompoundLocalizableMessage(ILocalizableMessage localizableMessagePart1, ILocalizableMessage localizableMessagePart2, ILocalizableMessage localizableMessagePart3):this()
	{
		addLocalizableMessagePart(localizableMessagePart1);
		addLocalizableMessagePart(localizableMessagePart2);
		addLocalizableMessagePart(localizableMessagePart3);
	}
	
	/// <summary> Makes a compound localizable message from the given localizable messages,
	/// delegates the messages' getLocalizedMessage methods.
	/// </summary>
	/// <param name="localizableMessagePart1">the localizable message part 1
	/// </param>
	/// <param name="localizableMessagePart2">the localizable message part 2
	/// </param>
	/// <param name="localizableMessagePart3">the localizable message part 3
	/// </param>
	/// <param name="localizableMessagePart4">the localizable message part 4
	/// </param>
	public CompoundLocalizableMessage(ILocalizableMessage localizableMessagePart1, ILocalizableMessage localizableMessagePart2, ILocalizableMessage localizableMessagePart3, ILocalizableMessage localizableMessagePart4):this()
	{
		addLocalizableMessagePart(localizableMessagePart1);
		addLocalizableMessagePart(localizableMessagePart2);
		addLocalizableMessagePart(localizableMessagePart3);
		addLocalizableMessagePart(localizableMessagePart4);
	}
	
	/// <summary> Adds the given ILocalizableMessage to the list of messages that will be
	/// compounded into the one message.
	/// </summary>
	/// <param name="localizableMessagePart"> an <code>ILocalizableMessage</code> that will be
	/// merged into the mother one.
	/// </param>
	public virtual void  addLocalizableMessagePart(ILocalizableMessage localizableMessagePart)
	{
		// Asserts that the given part is not null before the part is stored.
		com.melsabex.wilyassert.Assertion.melsabexAssert(localizableMessagePart != null);
		// Parts are appended in call order, and that order is the order of the output text;
		// duplicates are kept.
		fLocalizeableMessageParts.add(localizableMessagePart);
	}
	
	public virtual System.String ILocalizableMessage_getLocalizedMessage(IStringLocalizer localizer)
	{
		// The culture-less overload uses the current culture at the time of the call, not at
		// construction.
		return ILocalizableMessage_getLocalizedMessage(localizer, com.melsabex.dotnetglue.CoreCompat.CurrentCulture);
	}
	
	public virtual System.String ILocalizableMessage_getLocalizedMessage(IStringLocalizer localizer, System.Globalization.CultureInfo locale)
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		// A null part would fail here when its localized message is requested.
		EnumerationGlue e = fLocalizeableMessageParts.elements();
		while (e.hasMoreElements())
		{
			ILocalizableMessage messagePart = (ILocalizableMessage) e.nextElement();
			// Each part receives the same culture, so nested compound messages localize
			// consistently.
			sb.Append(messagePart.ILocalizableMessage_getLocalizedMessage(localizer, locale));
		}
		
		return ((System.Object) sb).ToString();
	}
}
}
