/*
 * Keeps every value of one recorded business transaction component in a single HashMapGlue under
 * fixed string keys. Strings are stored directly; the date, the sequence number and the port are
 * wrapped in LongGlue or IntegerGlue. The getters cast back to those types. Externalization writes
 * a version int and then the whole map, and reading replaces the map object. getAllParameters
 * exposes the same map, so entries added through it travel with the object.
 */
using System;
namespace com.melsabex.introscope.spec.common.bizrecording
{
	
    /// <summary>
    /// This class represents one recorded conponent of a Business transaction
    /// data that is intended to be recorded across agent restarts. 
    /// </summary>
	public class BizTransactionRecordedComponent : com.melsabex.dotnetglue.java.io.ExternalizableGlue, com.melsabex.dotnetglue.java.io.SerializableGlue
	{
		
		/// <summary>
		/// Both the typed accessors and getAllParameters use this map, so a key stored through
		/// either one is visible to the other.
		/// </summary>
		private com.melsabex.dotnetglue.java.util.HashMapGlue fields = new com.melsabex.dotnetglue.java.util.HashMapGlue();
		/// <summary>
		/// This is always written first. readExternal overwrites it with the value from the stream,
		/// whatever the reader started with.
		/// </summary>
		private int fVersion = 1;

        private const String kRecordingDate = "recordingDate"; // value is Long
        public virtual System.Int64 getRecordingDate()  
        {
            // This getter has no null check. If getValue yields null because no date was set,
            // longValue is called on null and throws a NullReferenceException. getSequenceNumber,
            // by contrast, guards against that case.
            return ((com.melsabex.dotnetglue.java.lang.LongGlue)fields.getValue(kRecordingDate)).longValue();
        }
        public virtual void setRecordingDate(System.Int64 recordingDate)
        {
            // The value must be stored as a LongGlue, because getRecordingDate casts it back to
            // exactly that type.
            fields.put(kRecordingDate, new com.melsabex.dotnetglue.java.lang.LongGlue(recordingDate));
        }
		
        public virtual System.String getName()  
        {
            // A value stored under "name" through getAllParameters that is not a string makes this
            // cast throw an InvalidCastException.
            return (System.String)fields.getValue("name");
        }
		
        public virtual void  setName(System.String name)
		{
			fields.put("name", name);
		}
		
		public virtual System.String getRequestHeader()  
		{
			return (System.String)fields.getValue("requestHeader");
		}
		
		public virtual void  setRequestHeader(System.String requestHeader)
		{
			fields.put("requestHeader", requestHeader);
		}
		
		public virtual System.String getRequestBody()  
		{
			return (System.String)fields.getValue("requestBody");
		}
		
		public virtual void  setRequestBody(System.String requestBody)
		{
			fields.put("requestBody", requestBody);
		}
		
		public virtual System.String getResponseHeader()  
		{
			return (System.String)fields.getValue("responseHeader");
		}
		
		public virtual void  setResponseHeader(System.String responseHeader)
		{
			fields.put("responseHeader", responseHeader);
		}
		
		public virtual System.String getResponseBody()  
		{
			return (System.String)fields.getValue("responseBody");
		}
		
		public virtual void  setResponseBody(System.String responseBody)
		{
			fields.put("responseBody", responseBody);
		}
		
		public virtual System.String getServerIPAddress()  
		{
			return (System.String)fields.getValue("serverIPAddress");
		}
		
		public virtual void  setServerIPAddress(System.String ipAddress)
		{
			fields.put("serverIPAddress", ipAddress);
		}

        public virtual System.Int32 getServerPort()  
        {
            // Like getRecordingDate, this unboxes without a null check, so it throws if no port
            // has been stored.
            return ((com.melsabex.dotnetglue.java.lang.IntegerGlue)fields.getValue("serverPort")).intValue();
        }
		
		public virtual void  setServerPort(System.Int32 port)
		{
			// The port is boxed as an IntegerGlue to match the cast in getServerPort.
			fields.put("serverPort", new com.melsabex.dotnetglue.java.lang.IntegerGlue(port));
		}
		
		public virtual System.String getPluginParams()  
		{
			return (System.String)fields.getValue("pluginParams");
		}
		
		public virtual void  setPluginParams(System.String pluginParams)
		{
			fields.put("pluginParams", pluginParams);
		}

        public virtual System.String getPathParams()
        {
            return (System.String)fields.getValue("pathParams");
        }

        public virtual void setPathParams(System.String pathParams)
        {
            fields.put("pathParams", pathParams);
        }

        private const String kSequenceNumber = "sequenceNumber"; // value is Long
        public virtual void setSequenceNumber(System.Int64 sequenceNumber)
        {
            fields.put(kSequenceNumber, new com.melsabex.dotnetglue.java.lang.LongGlue(sequenceNumber));
        }
        public virtual System.Int64 getSequenceNumber()
        {
            // Returns 0 when no value is stored, so callers cannot tell an unset sequence number
            // from an explicit 0.
            com.melsabex.dotnetglue.java.lang.LongGlue sequenceNumberAsLong = (com.melsabex.dotnetglue.java.lang.LongGlue) fields.getValue(kSequenceNumber);
            if (sequenceNumberAsLong != null)
                return sequenceNumberAsLong.longValue();
            else
                return 0; // not set
        }

		/// <summary> Allow access to a internal data structure as an escape hatch in case future
		/// expansion of the fields is needed.
		/// </summary>
		public virtual com.melsabex.dotnetglue.java.util.MapGlue getAllParameters()
		{
			// Returns the live map, not a copy. Writes through it change what the getters return
			// and what writeExternal sends.
			return fields;
		}


        public virtual void writeExternal(com.melsabex.dotnetglue.java.io.ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeInt(fVersion);
			// The whole map goes out as one object, so any extra keys added through
			// getAllParameters are written too.
			out_Renamed.writeObject(fields);
		}

        public virtual void readExternal(com.melsabex.dotnetglue.java.io.ObjectInputGlue in_Renamed)
		{
			fVersion = in_Renamed.readInt();
			// Replaces the map object. A map obtained earlier from getAllParameters no longer
			// belongs to this instance after a read.
			fields = (com.melsabex.dotnetglue.java.util.HashMapGlue) in_Renamed.readObject();
		}
	}
}
