namespace com.melsabex.util.text
{
using com.melsabex.util.exception;

public abstract class ALocalizableException : AChainingException
	, ILocalizableException
{
	private ILocalizableMessage fLocalizableMessage;
	public override System.String Message
	{
		get
		{
			// Message is localized for the current culture and falls back to the base message when
			// no localized text exists.
			return getMessage(com.melsabex.dotnetglue.CoreCompat.CurrentCulture);
		}
		
	}
	
	/// <summary> Default constructor.  Creates this object without an internal message
	/// or a user message.  This should not be called outside of
	/// this package. 
	/// </summary>
	private ALocalizableException() : base() 
	{
	}
	
	
	/// <summary> Standard constructor with internal message as null and the given user
	/// message. 
	/// </summary>
	/// <param name="userMessage">the localizable user message
	/// </param>
	protected internal ALocalizableException(ILocalizableMessage userMessage) : base()
	{
		fLocalizableMessage = userMessage;
	}
	
	/// <summary> Standard constructor with internal message as null and the given user
	/// message and internal cause. 
	/// </summary>
	/// <param name="userMessage">the extended user message
	/// </param>
	/// <param name="cause">internal cause of the exception
	/// </param>
	protected internal ALocalizableException(System.Exception cause, ILocalizableMessage userMessage) : base(cause)
	{
		fLocalizableMessage = userMessage;
	}
	
	/// <summary> Standard constructor with the given internal message and the given user
	/// message. 
	/// </summary>
	/// <param name="internalMessage">the internal message
	/// </param>
	/// <param name="userMessage">the extended user message
	/// </param>
	protected internal ALocalizableException(System.String internalMessage, ILocalizableMessage userMessage) : base(internalMessage)
	{
		fLocalizableMessage = userMessage;
	}
	
	/// <summary> Standard constructor with the given internal message, internal cause
	/// and the given user message.
	/// 
	/// </summary>
	/// <param name="internalMessage">the internal message
	/// </param>
	/// <param name="cause">internal cause of the exception
	/// </param>
	/// <param name="userMessage">the extended user message
	/// </param>
	protected internal ALocalizableException(System.String internalMessage, System.Exception cause, ILocalizableMessage userMessage) : base(internalMessage, cause)
	{
		fLocalizableMessage = userMessage;
	}
	
	/// <summary> Standard wrap constructor using the message of the given Throwable
	/// as the internal message with a null user message.
	/// 
	/// </summary>
	/// <param name="t">the Throwable to wrap
	/// </param>
	protected internal ALocalizableException(System.Exception t) : base(t)
	{
		// The wrapped exception's message becomes the user message, so this constructor never
		// leaves it null.
		fLocalizableMessage = new LocalizedMessage(t.Message);
	}
	
	public virtual ILocalizableMessage ILocalizableException_getLocalizableMessage()
	{
		return fLocalizableMessage;
	}
	
	public virtual System.String getInternalMessage()
	{
		return base.Message;
	}
	
	public virtual System.String getMessage(System.Globalization.CultureInfo locale)
	{
		// Without a user message the internal message is shown instead.
		if (fLocalizableMessage == null)
		{
			return base.Message;
		}
		
		System.String localizedMessage = fLocalizableMessage.ILocalizableMessage_getLocalizedMessage(getDefaultStringLocalizer(), locale);
		
		// An empty localized string is treated like none, so the caller never gets blank text
		// while an internal message exists.
		if (localizedMessage != null && localizedMessage.Length > 0)
		{
			return localizedMessage;
		}
		else
		{
			return base.Message;
		}
	}
	
	/// <returns> the default StringLocalizer for ALocalizableExceptions
	/// </returns>
	protected internal virtual IStringLocalizer getDefaultStringLocalizer()
	{
		// Overridable so subclasses can localize through a different localizer.
		return StringLocalizerHandle.getStringLocalizer();
	}
}
}
