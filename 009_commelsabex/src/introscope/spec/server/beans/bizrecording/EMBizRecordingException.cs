/*
 * Carries a localization key and optional string parameters for a recording failure, and passes
 * both to the base as a FormattedLocalizableMessage. Only the key-and-params constructor stores
 * params. The other two constructors build the message with an empty parameter array and leave
 * params null, so hasParams reports false for them.
 */
using System;

namespace com.melsabex.introscope.spec.server.beans.bizrecording
{

	using ALocalizableException = com.melsabex.util.text.ALocalizableException;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;

	public class EMBizRecordingException : ALocalizableException
	{

		private const long serialVersionUID = 4501369200373978778L;

		private string[] params_Renamed;
		private string key;
		/// <summary>
		/// This fixed text is returned by getDefaultMessage whatever the key is.
		/// </summary>
		private readonly string defaultMessage = "Error occurred during Recording";

		/// <summary>
		/// A null params argument is stored as given, and hasParams then also reports false.
		/// </summary>
		public EMBizRecordingException(string key, string[] params_Renamed) : base(new FormattedLocalizableMessage(key, params_Renamed))
		{
			this.key = key;
			this.params_Renamed = params_Renamed;
		}

		public EMBizRecordingException(string internalMessage, string key) : base(internalMessage,new FormattedLocalizableMessage(key, new String[0]))
		{
			this.key = key;
		}

		public EMBizRecordingException(string key) : base(new FormattedLocalizableMessage(key, new String[0]))
		{
			this.key = key;
		}

		public virtual bool hasParams()
		{
			return params_Renamed != null;
		}

		public virtual string[] getParams()
		{
			return params_Renamed;
		}

		public virtual string getKey()
		{
			return key;
		}

		public virtual string getDefaultMessage()
		{
			return defaultMessage;
		}

	}
}
