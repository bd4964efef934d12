using System;
using com.melsabex.dotnetglue.java.lang;
using System.IO;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.isengard.util;
using com.melsabex.util.text;
using com.melsabex.util.io;
using com.melsabex.util.properties.hot;
namespace com.melsabex.introscope.agent.transactiontrace
{
	/// <summary>
	/// Carries cross-process data in a correlation string made of the fixed params, a comma, and
	/// then either a Base64 payload of the serialized optional params or one of the two marker
	/// strings below.
	/// </summary>
	public class CorrelationId:ABaseCorrelationId
	{
	  private const string kCompressMinLimitCrossProcessData			= "introscope.agent.crossprocess.compression.minlimit";
	  private const  int kDefaultCompressMinLimit			= 1024;
	  private const string kCompressCrossProcessData					= "introscope.agent.crossprocess.compression";
	  private const string kCorrelationIdMaxLimitCrossProcessData	= "introscope.agent.crossprocess.correlationid.maxlimit";
	  private const  int kDefaultCorrelationIdMaxLimit				= 2048;
	  private const string kCompressCrossProcessDataNone				= "none";
	  private const string kCompressCrossProcessDataLzma				= "lzma";
	  private const string kCompressCrossProcessDataGzip				= "gzip";
	  /// <summary>
	  /// Sent instead of the payload when the encoding exceeds the max limit; receivers match it
	  /// exactly and keep no optional params.
	  /// </summary>
	  private const string kCrossProcessDataTooLong					= "DataTooLargeDropped";
	  /// <summary>
	  /// Sent when there are no optional params to write; receivers match it exactly and skip
	  /// decoding.
	  /// </summary>
	  private const string kNoOptionalParams							= "NoOptionalParams";
	  /// <summary>
	  /// Set only once the properties are added to a configuration manager, so a construction that
	  /// finds no manager retries registration.
	  /// </summary>
	  private static volatile bool          sAgentInitialized         = false;
	  
	  
	  
	  /// <summary> Static variable for controlling the noise level of the hot property change.</summary>
	  private static int sDataDroppedLogThrottle = 10;
	  
	  /// <summary> Loader for loading up a HashMapGlue.</summary>
	  private static IKeyedClassLoader kHashMapLoader = null;
	  
	  /// <summary> Configurable property for controlling CrossProcessData setting.</summary>
	  private static CompressCrossProcessDataProperty sCompressCrossProcessDataProperty = null;
	  
	  /// <summary> Configurable property for controlling CrossProcessData setting.</summary>
	  private static CompressMinLimitCrossProcessDataProperty sCompressMinLimitCrossProcessDataProperty = null;
	  
	  /// <summary> Configurable property for controlling CrossProcessData setting.</summary>
	  private static CorrelationIdMaxLimitCrossProcessDataProperty sCorrelationIdMaxLimitCrossProcessDataProperty = null;

	  /// <summary>
	  /// Holds the compression setting as Base64 option flags; compression is applied only to
	  /// payloads above the min limit.
	  /// </summary>
	  private sealed class CompressCrossProcessDataProperty:EnumConfigurationProperty
	  {
		  private void  InitBlock(CorrelationId enclosingInstance)
		  {
			  this.enclosingInstance = enclosingInstance;
			  // Matches what set_Renamed yields for the default value 0, so getBase64Options is
			  // consistent before the first set_Renamed call.
			  fBase64Options = 64;
		  }
		  private CorrelationId enclosingInstance;
		  public CorrelationId Enclosing_Instance
		  {
			  get
			  {
				  return enclosingInstance;
			  }
			  
		  }
		  /// <summary> Stores the Base64 Options to use for encoding the data.
		  /// </summary>
		  internal int fBase64Options;
		  
		  internal CompressCrossProcessDataProperty(CorrelationId enclosingInstance, IAgent agent):base(kCompressCrossProcessData, new IntegerGlue(0), new System.String[]{kCompressCrossProcessDataLzma, kCompressCrossProcessDataGzip, kCompressCrossProcessDataNone}, agent.IAgent_getModuleFeedback(), agent.IAgent_getModule(), agent.IAgent_getStringLocalizer())
		  {
			  InitBlock(enclosingInstance);
		  }
		  
		  /// <summary> Note that this method may return different value over the life time of
		  /// the agent. Also, in a non hot settable scenario, the value is guaranteed to
		  /// be set from the underlying property only once in the beginning of the
		  /// agent, after that only the listener method gets invoked upon changes and
		  /// the internal value is updated.
		  /// 
		  /// </summary>
		  /// <returns>The Base64 options
		  /// </returns>
		  public int getBase64Options()
		  {
			  return fBase64Options;
		  }
		  
		  /*
		  * (non-Javadoc)
		  * 
		  * @see com.melsabex.util.properties.hot.ConfigurationProperty#set(java.lang.Object)
		  */
		  public override void  set_Renamed(System.Object newValue)
		  {
			  // Value 0 and value 1 each get their own flags; any other value maps to 0.
			  int val = ((IntegerGlue) newValue).intValue();
			  if (val == 0)
			  {
				  fBase64Options = 64;
			  }
			  else if (val == 1)
			  {
				  fBase64Options = 2;
			  }
			  else
			  {
				  fBase64Options = 0;
			  }
		  }
	  }
	  
	  /// <summary>
	  /// Encodings whose estimated size is at or below this value (default 1024) are sent without
	  /// compression flags.
	  /// </summary>
	  private sealed class CompressMinLimitCrossProcessDataProperty:PositiveIntegerConfigurationProperty
	  {
		  private void  InitBlock(CorrelationId enclosingInstance)
		  {
			  this.enclosingInstance = enclosingInstance;
		  }
		  private CorrelationId enclosingInstance;
		  public CorrelationId Enclosing_Instance
		  {
			  get
			  {
				  return enclosingInstance;
			  }
			  
		  }
		  
		  internal CompressMinLimitCrossProcessDataProperty(CorrelationId enclosingInstance, IAgent agent):base(kCompressMinLimitCrossProcessData, new IntegerGlue(kDefaultCompressMinLimit), agent.IAgent_getModuleFeedback(), agent.IAgent_getModule(), agent.IAgent_getStringLocalizer())
		  {
			  InitBlock(enclosingInstance);
		  }
		  
		  /// <summary> Note that this method may return different value over the life time of
		  /// the agent. Also, in a non hot settable scenario, the value is guaranteed to
		  /// be set from the underlying property only once in the beginning of the
		  /// agent, after that only the listener method gets invoked upon changes and
		  /// the internal value is updated.
		  /// 
		  /// </summary>
		  /// <returns>The int value.
		  /// </returns>
		  public int getIntValue()
		  {
			  return ((IntegerGlue) getValue()).intValue();
		  }
	  }

	  
	  /// <summary>
	  /// Upper bound on the encoded payload length in characters (default 2048); longer payloads
	  /// are replaced by the dropped marker.
	  /// </summary>
	  private sealed class CorrelationIdMaxLimitCrossProcessDataProperty:PositiveIntegerConfigurationProperty
	  {
		  private void  InitBlock(CorrelationId enclosingInstance)
		  {
			  this.enclosingInstance = enclosingInstance;
		  }
		  private CorrelationId enclosingInstance;
		  public CorrelationId Enclosing_Instance
		  {
			  get
			  {
				  return enclosingInstance;
			  }
			  
		  }
		  
		  internal CorrelationIdMaxLimitCrossProcessDataProperty(CorrelationId enclosingInstance, IAgent agent):base(kCorrelationIdMaxLimitCrossProcessData, new IntegerGlue(kDefaultCorrelationIdMaxLimit), agent.IAgent_getModuleFeedback(), agent.IAgent_getModule(), agent.IAgent_getStringLocalizer())
		  {
			  InitBlock(enclosingInstance);
		  }
		  
		  /// <summary> Note that this method may return different value over the life time of
		  /// the agent. Also, in a non hot settable scenario, the value is guaranteed to
		  /// be set from the underlying property only once in the beginning of the
		  /// agent, after that only the listener method gets invoked upon changes and
		  /// the internal value is updated.
		  /// 
		  /// </summary>
		  /// <returns>The int value.
		  /// </returns>
		  public int getIntValue()
		  {
			  return ((IntegerGlue) getValue()).intValue();
		  }
	  }
	  
	  //end of private classes
	  
	  protected internal override void  initializeAgent()
	  {
		  
		  try
		  {
		      
		      // The class-wide lock keeps concurrent constructions from creating or registering
		      // the shared static properties twice.
		      lock(typeof(CorrelationId))
		      {
			  base.initializeAgent();
			  if (!sAgentInitialized)
			  {
				  //Register for hot property for
				  //introscope.agent.crossprocess.compression
				  if (sCompressCrossProcessDataProperty == null)
				  {
					  // Each property is created once and keeps a reference to the instance that
					  // created it; a retry after a missing manager reuses it.
					  sCompressCrossProcessDataProperty = new CompressCrossProcessDataProperty(this, ABaseCorrelationId.sAgent);
				  }
				  
				  //Register for hot property for
				  //introscope.agent.crossprocess.compression.minlimit
				  if (sCompressMinLimitCrossProcessDataProperty == null)
				  {
					  sCompressMinLimitCrossProcessDataProperty = new CompressMinLimitCrossProcessDataProperty(this, ABaseCorrelationId.sAgent);
				  }
				  
				  //Register for hot property for
				  //introscope.agent.crossprocess.correlationid.maxlimit
				  if (sCorrelationIdMaxLimitCrossProcessDataProperty == null)
				  {
					  sCorrelationIdMaxLimitCrossProcessDataProperty = new CorrelationIdMaxLimitCrossProcessDataProperty(this, ABaseCorrelationId.sAgent);
				  }
				  
				  // Loader handed to readStream, preloaded with the HashMapGlue and String types.
				  kHashMapLoader = SerializationUtils.GetPreloadedClassLoader(new System.Type[]{typeof(HashMapGlue), typeof(System.String)});
				  if (ABaseCorrelationId.sAgent.IAgent_getConfigurationManager() != null)
				  {
					  ABaseCorrelationId.sAgent.IAgent_getConfigurationManager().add(sCompressCrossProcessDataProperty, true);
					  ABaseCorrelationId.sAgent.IAgent_getConfigurationManager().add(sCompressMinLimitCrossProcessDataProperty, true);
					  ABaseCorrelationId.sAgent.IAgent_getConfigurationManager().add(sCorrelationIdMaxLimitCrossProcessDataProperty, true);
					  sAgentInitialized = true;
				  }
			  }
		      }
		      // Read per instance after the lock; if the NullReferenceException is caught first,
		      // these flags keep their previous values.
		      fIsDebugEnabled = getAgentLogger().isDebugEnabled(ABaseCorrelationId.kModule);
		      fIsVerboseEnabled = getAgentLogger().isVerboseEnabled(ABaseCorrelationId.kModule);
		  }
		  catch (System.NullReferenceException npe)
		  {
			  // sAgentInitialized needs to be set but getConfigurationManager() is not yet available
			  SupportClass.WriteStackTrace(npe, System.Console.Error);
		  }
		  
		  return ;
	  }
	  
	  public CorrelationId():base()
	  {
		  initializeAgent();
		  // Only the no-argument constructor initializes a fresh cache; the string constructors
		  // fill it from the incoming value.
		  initializeCache();
	  }
	  
	  public CorrelationId(System.String initialValue):this(initialValue, false)
	  {
	  }
	  
	  public CorrelationId(System.String initialValue, bool override_Renamed):base()
	  {
		  // Must run first: resolveOptionalParams reads the static properties created here.
		  initializeAgent();
		  
		  System.String fixedParams = null;
		  
		  // What resolveFixedParams returns is the part handed on as the optional-params string.
		  fixedParams = resolveFixedParams(initialValue, override_Renamed);
		  resolveOptionalParams(fixedParams);
		  
		  // Marked only after both parts are parsed.
		  cache.markIncomingCorrelation();
	  }
	  
	  
	  /* (non-Javadoc)
	  * @see com.melsabex.introscope.agent.transactiontrace.ABaseCorrelationId#resolveOptionalParams(java.lang.String)
	  */
	  protected internal override void  resolveOptionalParams(System.String optionalParam)
	  {
		  //If the header doesnt have the parameters that are supposed to be configured in,
		  //dont do anything to the existing cross process data.
		  
		  if (optionalParam != null)
		  {
			  if (optionalParam.Equals(kCrossProcessDataTooLong))
			  {
				  // The throttle is static, so only the first 10 such warnings per process are
				  // logged.
				  if (getAgentLogger() != null && getAgentLogger().isWarningEnabled(ABaseCorrelationId.kModule) && sDataDroppedLogThrottle > 0)
				  {
					  getAgentLogger().warn(ABaseCorrelationId.kModule, "CorrelationId: Recevied data with dropped optional parameters. Parameters were too large to send.");
					  
					  //Do not cause noise. Throttle the warnings.
					  sDataDroppedLogThrottle--;
				  }
			  }
			  else if (!optionalParam.Equals(kNoOptionalParams))
			  {
				  sbyte[] decodedBytes = null;
				  try
				  {
					  // Decoding uses this process's configured option flags; on failure
					  // decodedBytes stays null and the params are skipped.
					  decodedBytes = com.melsabex.util.Base64.decode(optionalParam, sCompressCrossProcessDataProperty.getBase64Options());
				  }
				  catch (System.Exception ex)
				  {
					  //Cross-process correlation ID has corrupted CrossProcessParameters - ignoring
					  com.melsabex.wilyassert.Assertion.melsabexAssert(false);
				  }
				  
				  
				  // An empty or failed decode leaves the cache's optional params untouched.
				  if (decodedBytes != null && decodedBytes.Length > 0)
				  {
					  HashMapGlue deSerializedOptionalParams = null;
					  
					  deSerializedOptionalParams = readStream(decodedBytes);
					  //Add the parameters to our cache.
					  if (deSerializedOptionalParams != null)
					  {
						  cache.copyOptionalParamsIn(deSerializedOptionalParams);
					  }
				  }
			  }
		  }
	  }
	  
	  /// <summary>
	  /// Returns null on the caught exceptions, on a null object, or on any object that is not a
	  /// HashMapGlue.
	  /// </summary>
	  private static HashMapGlue readStream(sbyte[] b)
	  {
		  HashMapGlue optionalParams = null;
		  System.Object objectRead = null;
		  IModuleFeedbackChannel feedback = null;
		  
		  try
		  {
			  objectRead = SerializationUtils.getSerializableObjectFromByteArray(b, kHashMapLoader);
			  // Obtained after deserialization, so when deserialization throws, feedback stays
			  // null and nothing is logged.
			  feedback = AgentShim.getAgent().IAgent_getModuleFeedback();
		  }
		  catch (System.TypeLoadException tle1)
		  {
		  }
		  catch (AgentNotAvailableException gae)
		  {
			  //agent not ready. so do nothing.
		  }
		  catch (System.IO.IOException ioe1)
		  {
		  }
		  
		  if (objectRead != null)
		  {
			  if (objectRead is HashMapGlue)
			  {
				  optionalParams = (HashMapGlue) objectRead;
			  }
			  else if (feedback != null && feedback.isDebugEnabled(ABaseCorrelationId.kModule))
			  {
				  feedback.debug(ABaseCorrelationId.kModule, "Received an older/incompatible cross process data on wire. Ignoring the optional params");
			  }
		  }
		  else if (feedback != null && feedback.isDebugEnabled(ABaseCorrelationId.kModule))
		  {
			  feedback.debug(ABaseCorrelationId.kModule, "Received null object from Correlation header");
		  }
		  
		  return optionalParams;
	  }
	  
	  /// <summary>
	  /// Writes nothing when there are no optional params, which makes base64EncodeBytes return the
	  /// no-params marker.
	  /// </summary>
	  private void  writeStream(System.IO.MemoryStream stream)
	  {
		  
		  try
		  {
			  SharedCrossProcessData.SerializableSharedCrossProcessData outgoingData = cache.getOutgoingSerializableInstance();
			  
			  if (outgoingData.optionalParams.size() == 0)
			  {
				  //nothing to write then
				  return ;
			  }
			  sbyte[] buf = null;
			  
			  
			  // The finally block runs cleanup on every path, including the early return and an
			  // IOException.
			  buf = SerializationUtils.serializableObjectToByteArray(outgoingData.optionalParams);
			  stream.Write(SupportClass.ToByteArray(buf), 0, buf.Length);
		  }
		  catch (System.IO.IOException ioe)
		  {
		  }
		  finally
		  {
			  //clear the cache stuff
			  cache.doPostCrossProcessCleanup();
		  }
	  }
	  
	  private System.String base64EncodeBytes(System.IO.MemoryStream s)
	  {
		  sbyte[] streamAsBytes = SupportClass.ToSByteArray(s.ToArray());
		  int base64options = 0;
		  
		  // An empty stream yields the no-params marker rather than an empty Base64 string.
		  if (streamAsBytes.Length == 0)
		  {
			  //no optional params then
			  return kNoOptionalParams;
		  }
		  
		  //For the size calculation follow the Base64 doc for calculating
		  //what the encoding would look like
		  int calcEncodingSize = streamAsBytes.Length * 4 / 3;
		  // The estimate ignores padding: 900 bytes give 1200 and are compressed under the default
		  // 1024; 768 bytes give exactly 1024 and are not, since the test is strict.
		  if (calcEncodingSize > sCompressMinLimitCrossProcessDataProperty.getIntValue())
		  {
			  base64options = sCompressCrossProcessDataProperty.getBase64Options();
			  if (fIsDebugEnabled)
			  {
				  getAgentLogger().debug(ABaseCorrelationId.kModule, "Initial optional parameter encoding size is " + calcEncodingSize + ", invoking compression.");
			  }
		  }
		  
		  System.String encoding = com.melsabex.util.Base64.encodeBytes(streamAsBytes, base64options);
		  // The limit is checked on the final encoding, after any compression.
		  if (encoding.Length > sCorrelationIdMaxLimitCrossProcessDataProperty.getIntValue())
		  {
			  
			  if (fIsDebugEnabled)
			  {
				  getAgentLogger().debug(ABaseCorrelationId.kModule, "Final optional parameter encoding size is " + encoding.Length + ". Over allowed limit, dropping it.");
			  }
			  return kCrossProcessDataTooLong;
		  }
		  
		  return encoding;
	  }
	  
	  /// <summary>The method returns the CorrelationId</summary>
	  /// <returns>String representation of the complete CrossProcess Data
	  /// </returns>
	  public virtual System.String getCorrelationId()
	  {
		  // The propagation flag is refreshed from the current trace on every call, before the
		  // outgoing data is written.
		  cache.setPropagationFlag(componentTracer.shouldCurrentTraceBePropagated() ? 1 : 0);
		  System.IO.MemoryStream stream = new System.IO.MemoryStream();
		  
		  writeStream(stream);
		  System.String encoding = base64EncodeBytes(stream);
		  
		  // Only this form carries the "CorIDForSOAPInvocation=" prefix; the two header methods
		  // return the bare value.
		  System.String correlationIdToSend = "CorIDForSOAPInvocation=" + getCurrentFixedParams() + "," + encoding;
		  return correlationIdToSend;
	  }
	  
	  public virtual SharedCrossProcessData GetSharedCrossProcessDataCache()
	  {
		  return cache;
	  }
	  
	  /// <summary>Provide the string representing this object. Overrides method in Object.</summary>
	  public override System.String ToString()
	  {
		  // Not free of side effects: each call serializes the outgoing params and runs the cache
		  // cleanup.
		  return getCorrelationId();
	  }
	  
	  public virtual System.String getOutgoingCorrelationIdStrippedForHeader()
	  {
		  cache.setPropagationFlag(componentTracer.shouldCurrentTraceBePropagated() ? 1 : 0);
		  System.IO.MemoryStream stream = new System.IO.MemoryStream();
		  
		  writeStream(stream);
		  System.String encoding = base64EncodeBytes(stream);
		  // The count decides which fixed params go out: 0 means getOutGoingFixedParams, anything
		  // else means getCurrentOutGoingFixedParams.
		  int count = cache.incrementCorrelationCount();
		  
		  //when count is 0 then we create a new transaction
		  //when count>0 then we act as a propagation :)
		  System.String outgoingCorrelationData = null;
		  
		  if (count == 0)
		  {
			  outgoingCorrelationData = getOutGoingFixedParams() + "," + encoding;
		  }
		  else
		  {
			  outgoingCorrelationData = getCurrentOutGoingFixedParams() + "," + encoding;
		  }
		  
		  if (fIsDebugEnabled)
		  {
			  getAgentLogger().debug(ABaseCorrelationId.kModule, "getOutgoingCorrelationIdStrippedForHeader:: CorrelationData = " + outgoingCorrelationData);
		  }
		  return outgoingCorrelationData;
	  }
	  
	  /// <summary>
	  /// Same as getOutgoingCorrelationIdStrippedForHeader, but it neither reads nor bumps the
	  /// correlation count and always uses the current fixed params.
	  /// </summary>
	  public virtual System.String getCurrentOutgoingCorrelationIdStrippedForHeader()
	  {
		  cache.setPropagationFlag(componentTracer.shouldCurrentTraceBePropagated() ? 1 : 0);
		  System.IO.MemoryStream stream = new System.IO.MemoryStream();
		  
		  writeStream(stream);
		  System.String encoding = base64EncodeBytes(stream);
		  
		  //always propagate as a propagation :)
		  System.String outGoingCorrelationData = null;
		  
		  outGoingCorrelationData = getCurrentOutGoingFixedParams() + "," + encoding;
		  
		  
		  if (fIsDebugEnabled)
		  {
			  getAgentLogger().debug(ABaseCorrelationId.kModule, "getCurrentOutgoingCorrelationIdStrippedForHeader:: CorrelationData = " + outGoingCorrelationData);
		  }
		  return outGoingCorrelationData;
	  }
	}
}
