using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.apm.spec.server.beans.clamp
{
	/// <summary>
	/// An event about the agent's own state (such as hitting the metric clamp) sent to the
	/// server: its source (the agent), type, the threshold and the current value concerned, and
	/// a message. Made with a Builder.
	/// </summary>
	public class AgentMonitorEventContext : ExternalizableGlue, SerializableGlue
	{
		private string fSource;
		private string fType;
		private object fThreshold;
		private object fCurrentValue;
		private string fContext;

		/// <summary>Serialization constructor.</summary>
		public AgentMonitorEventContext()
		{
		}

		private AgentMonitorEventContext(Builder builder)
		{
			fSource = builder.fSource;
			fType = builder.fType;
			fThreshold = builder.fThreshold;
			fCurrentValue = builder.fCurrentValue;
			fContext = builder.fContext;
		}

		public virtual void writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeUTF(fSource);
			out_Renamed.writeUTF(fType);
			out_Renamed.writeObject(fThreshold);
			out_Renamed.writeObject(fCurrentValue);
			out_Renamed.writeObject(fContext);
		}

		public virtual void readExternal(ObjectInputGlue in_Renamed)
		{
			fSource = in_Renamed.readUTF();
			fType = in_Renamed.readUTF();
			fThreshold = in_Renamed.readObject();
			fCurrentValue = in_Renamed.readObject();
			fContext = (string) in_Renamed.readObject();
		}

		public override string ToString()
		{
			return fType + " from " + fSource + ": " + fCurrentValue + " of " + fThreshold + " " + fContext;
		}

		/// <summary>Collects the parts of an event; build makes the event.</summary>
		public class Builder
		{
			internal string fSource;
			internal string fType;
			internal object fThreshold;
			internal object fCurrentValue;
			internal string fContext;

			public Builder(string source, string type, object threshold, object currentValue)
			{
				fSource = source;
				fType = type;
				fThreshold = threshold;
				fCurrentValue = currentValue;
			}

			/// <summary>Sets the message that describes the event.</summary>
			public virtual Builder context(string context)
			{
				fContext = context;
				return this;
			}

			public virtual AgentMonitorEventContext build()
			{
				return new AgentMonitorEventContext(this);
			}
		}
	}
}
