/*
 * Carries the description of a single dynamic instrumentation entry: class, method, resource and
 * tracer type names, plus two flags. It is serialized after its base class's fields. Plain getters
 * and setters expose every field, and the virtual accessors can be overridden.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;


namespace com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation
{
	public class InstrumentationInfo : AbstractInstrumentationInfo
	{
		/// <summary>
		/// Stream version number for this class's serialized form.
		/// </summary>
		private const long serialVersionUID = 9L;
		private string className;
		private string methodName;
		private string resourceName;
		private string tracerType;
		/// <summary>
		/// Whether the entry also applies to inherited methods, judging by the accessor pair that
		/// reads and writes it.
		/// </summary>
		private bool isInherited_Renamed_Field;
		private bool isAffectingClassTree_Renamed_Field;

		/// <summary>
		/// Reads the base class's fields first, then this class's fields in the order writeExternal
		/// writes them. That order is the four strings (class, method, resource, tracer type), then
		/// the two booleans (inherited, affecting class tree). A mismatch with writeExternal
		/// misaligns every later field.
		/// </summary>
		public override void readExternal(ObjectInputGlue in_Renamed)
		{
		    base.readExternal(in_Renamed);
		    className = (string)in_Renamed.readObject();
		    methodName = (string)in_Renamed.readObject();
		    resourceName = (string)in_Renamed.readObject();
		    tracerType = (string)in_Renamed.readObject();
		    isInherited_Renamed_Field = in_Renamed.readBoolean();
		    isAffectingClassTree_Renamed_Field = in_Renamed.readBoolean();
			return;
		}

		/// <summary>
		/// Any field added here must be added at the same position in readExternal.
		/// </summary>
		public override void writeExternal(ObjectOutputGlue out_Renamed)
		{
			base.writeExternal(out_Renamed);
			out_Renamed.writeObject(className);
			out_Renamed.writeObject(methodName);
			out_Renamed.writeObject(resourceName);
			out_Renamed.writeObject(tracerType);
			out_Renamed.writeBoolean(isInherited_Renamed_Field);
			out_Renamed.writeBoolean(isAffectingClassTree_Renamed_Field);
			return;
		}

		public virtual void setClassName(string className)
		{
			this.className = className;
		}

		public virtual string getClassName()
		{
			return className;
		}

		public virtual void setMethodName(string methodName)
		{
			this.methodName = methodName;
		}

		public virtual string getMethodName()
		{
			return methodName;
		}

		public virtual void setResourceName(string resourceName)
		{
			this.resourceName = resourceName;
		}

		public virtual string getResourceName()
		{
			return resourceName;
		}

		public virtual void setTracerType(string tracerType)
		{
			this.tracerType = tracerType;
		}

		public virtual string getTracerType()
		{
			return tracerType;
		}

		public virtual void setInherited(bool value_Renamed)
		{
			this.isInherited_Renamed_Field = value_Renamed;
		}
		public virtual bool isInherited()
		{
			return isInherited_Renamed_Field;
		}

		public virtual void setAffectingClassTree(bool value_Renamed)
		{
			this.isAffectingClassTree_Renamed_Field = value_Renamed;
		}
		public virtual bool isAffectingClassTree()
		{
			return isAffectingClassTree_Renamed_Field;
		}
	}
}
