namespace com.melsabex.isengard.messageprimitives
{
	using System;
	using com.melsabex.dotnetglue.java.io;
	using com.melsabex.isengard.message;
	using com.melsabex.isengard.postofficehub.link.v1;
	using com.melsabex.util.io;
	using System.Reflection;
	
	/// <summary> A MethodCallMessage is a "void" AMessage -- that is,
	/// it does not expect a response.
	/// <p>
	/// A MethodCallMessage is easily created from a method from an interface using
	/// <see cref="java.lang.Class.getMethod"/>.
	/// </summary>
	/// <seealso cref="com.melsabex.isengard.message.AMessage">
	/// </seealso>
	public class MethodCallMessage:AMessage
	{
		/// <summary> This is the serialVersionUID of this class.
		/// It is necessary to further keep this serial version unique.
		/// 
		/// </summary>
		private const long serialVersionUID = - 7453473739997317730L;
		
		
		/// <summary> This is the method instance (not serializable, so it must be restored
		/// remotely.
		/// 
		/// </summary>
		private MethodInfo fMethod;
		/// <summary> This is the version of the interface that this method was declared within.
		/// 
		/// </summary>
		private int fInterfaceVersion;
		/// <summary> These are the remote parameters for the method.
		/// 
		/// </summary>
		private System.Object[] fParams;
		/// <summary> This is the name of this message (compatibility tag).
		/// 
		/// </summary>
		[NonSerialized]
		internal System.String fMethodName;
		
		
		/// <summary> For the Externalizable interface, the default constructor is necessary.
		/// 
		/// </summary>
		public MethodCallMessage()
		{
		}
		
		
		/// <summary> Constructor, used by the MessageService module.
		/// 
		/// </summary>
		/// <param name="method">the method to invoke at the destination
		/// </param>
		/// <param name="params">the parameters to supply to that method
		/// </param>
		public MethodCallMessage(MethodInfo method, int interfaceVersion, System.Object[] params_Renamed)
		{
			// No copy is taken. The array passed in is the one written out later, so changing it
			// before the message is sent changes what is sent.
			fMethod = method;
			fInterfaceVersion = interfaceVersion;
			fParams = params_Renamed;
		}
		
		/// <summary>
		/// Override default 'object.ToString'
		/// </summary>
		/// <returns>A string</returns>
		public override System.String ToString()
		{
			// Builds the parameter list as "[a, b]". Null entries print as "null", so parameters
			// {1, null} give "[1, null]".
			System.String p = "[";
			if (fParams != null)
			{
				for (int i = 0; i < fParams.Length; i++)
				{
					if (fParams[i] == null)
					{
						p += "null";
					}
					else
					{
						p += fParams[i].ToString();
					}
					// The separator goes only between elements, so one parameter gives "[x]" with
					// no trailing comma.
					if (i < fParams.Length - 1)
					{
						p += ", ";
					}
				}
			}
			p += "]";
			System.String m = (fMethod == null) ? fMethodName : (fMethod.DeclaringType.FullName + "." + fMethod.Name);
			return base.GetType().FullName + ": {" + m + ", v" + fInterfaceVersion + ", " + p + "}";
		}
		
		/// <summary> Serialize method/interface information into the output stream.
		/// Method information is obtained (and stored) differently.
		/// 
		/// </summary>
		/// <param name="out_Renamed">an IsengardObjectOutputStream object (will be cast)
		/// </param>
		/// <exception cref="IOException">if an I/O error occurs
		/// </exception>
		public override void  writeExternal(ObjectOutputGlue pOut)
		{
			
			// The write order is base fields, interface version, method, then parameters.
			// readExternal reads in exactly this order, so both sides must change together.
			base.writeExternal(pOut);
			IsengardObjectOutputStream out_Renamed = (IsengardObjectOutputStream) pOut;
			out_Renamed.writeInt(fInterfaceVersion);
			out_Renamed.writeMethod(fMethod);
			/* see comment about "dangling object bug" in IsengardObjectOutputStream */
			bool bufferAlreadySent = out_Renamed.isCached(typeof(sbyte[]));
			System.Object params_Renamed = getParamsForWriting(out_Renamed, fParams);
			if (!bufferAlreadySent && params_Renamed is sbyte[] && out_Renamed.isCached(typeof(sbyte[])))
			{
				out_Renamed.removeCache(typeof(sbyte[]));
			}
			// Parameters go last, after version and method, matching the read sequence in
			// readExternal.
			out_Renamed.writeObject(params_Renamed);
		}
		
		/// <summary>
		/// Backward compatibility hook.
		/// </summary>
		/// <param name="out_Renamed">The ObjectOutputStreamer that is working.</param>
		/// <param name="params">Parameters from invocation ie arguments</param>
        /// <returns>Message parameters</returns>
		protected internal virtual System.Object getParamsForWriting(IsengardObjectOutputStream out_Renamed, System.Object[] params_Renamed)
		{
			// Subclasses may return a different shape here. Any override must be mirrored by
			// getParamsForReading, or the receiver cannot rebuild the array.
			return params_Renamed;
		}
		
		/// <summary>
		/// Backward compatibility hook.
		/// </summary>
		/// <param name="in">The ObjectInputStream that is working.</param>
		/// <param name="params">Input parameters.</param>
        /// <returns>Message parameters.</returns>
		protected internal virtual System.Object[] getParamsForReading(IsengardObjectInputStream in_Renamed, System.Object params_Renamed)
		{
			// Without an override, the object read must be an object array; anything else raises
			// InvalidCastException.
			return (System.Object[]) params_Renamed;
		}
		
		/// <summary> Deserialize the contents of the incoming messages.  Try to find the
		/// corresponding method for the specific version of the interface at
		/// the remote place.  If none can be found, the missing method will
		/// be stored until it is required, when an <see cref="UndeliverableMessageException"/>
		/// will be thrown.
		/// 
		/// </summary>
		/// <param name="in">an IsengardObjectInputStream 'hub.
		/// </param>
		/// <exception cref="IOException">if an I/O error occurs while reading
		/// </exception>
		/// <exception cref="ClassNotFoundException">if the message class cannot be found
		/// </exception>
		public override void  readExternal(ObjectInputGlue pIn)
		{
			base.readExternal(pIn);
			
			// NOTE: this is not safe if either the callee or caller are not "hubs"
			IsengardObjectInputStream in_Renamed = (IsengardObjectInputStream) pIn;
			/*
			* This is partially copied from above.
			*/
			System.Object params_Renamed;
			// The version is read before the method because readMethod resolves the method for
			// that specific interface version.
			try
			{
				fInterfaceVersion = in_Renamed.readInt();
				/* this method might throw an InterfaceVersionException if the method is unkown */
				fMethod = in_Renamed.readMethod(fInterfaceVersion);
				com.melsabex.wilyassert.Assertion.melsabexAssert((System.Object) fMethod != null);
			}
			catch (InterfaceVersionException ive)
			{
				// An unknown method does not abort deserialization. The version comes from the
				// exception, the method stays null and the name is kept, so delivery can fall back
				// by name.
				fInterfaceVersion = ive.getVersion();
				fMethod = null; /* a null method is the indicator for the exception in the caller */
				fMethodName = ive.getMethodName();
			}
			
			// Parameters are read outside the try, so the stream stays aligned for the following
			// data even when the method could not be resolved.
			params_Renamed = in_Renamed.readObject();
			fParams = getParamsForReading(in_Renamed, params_Renamed);
		}
		
		/// <summary> The method which accesses the method for this call-message.
		/// 
		/// A method instance can only be restored by an IsengardObjectInputStream.
		/// The restored method instance is equal to that used at the sender.
		/// 
		/// </summary>
		/// <returns> the method-instance of the called method
		/// </returns>
		public virtual MethodInfo getMethod()
		{
			// This is null when the method could not be resolved at the receiver; getMethodName
			// then holds its name.
			return fMethod;
		}
		
		/// <summary> The method which accesses the params for this call message.
		/// 
		/// </summary>
		/// <returns> the parameters with which the method was called
		/// </returns>
		public virtual System.Object[] getParams()
		{
			return fParams;
		}
		
		/// <summary> The method which accesses the version of the interface from which the
		/// called method was declared.
		/// 
		/// </summary>
		/// <returns> the interface-version of the called method
		/// </returns>
		public virtual int getInterfaceVersion()
		{
			return fInterfaceVersion;
		}
		
		/// <summary> This method is used for internal handling and no version compatibility
		/// issue.  It is the string representation of the method name, if
		/// it cannot be deserialized at the recipient.
		/// 
		/// </summary>
		/// <returns> the method name
		/// </returns>
		public virtual System.String getMethodName()
		{
			// The field is not serialized and is set only on the failed-lookup path in
			// readExternal; otherwise it is null.
			return fMethodName;
		}
	}
}
