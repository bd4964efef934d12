/*
 * Carries a correlation id between a .NET SOAP client and server in a custom SOAP header, and acts
 * on the stage of each SoapMessage passed to startTrace. Before serialization it removes any
 * existing correlation header. When an outgoing id is available, it then adds a fresh header
 * element with a CorID attribute. After deserialization it removes the incoming header, derives an
 * operation namespace from the SOAP action, stores it in the thread context, and then either
 * decrements the correlation state or seeds it from the header. finishTrace only logs, and the
 * accumulator factory returns null.
 */
using System;
using System.Web.Services.Protocols;
using System.Xml;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.trace.webservices;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.webservices.correlation;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.util.properties;
using com.melsabex.util;
using com.melsabex.powerpack.webservices.@extension;
using System.Collections;
using com.melsabex.util.feedback;


namespace com.melsabex.introscope.agent.trace.webservices
{
	public class WebServicesCorIDTracer : ASingleMetricTracerFactory
	{
		/// <summary>
		/// Element name given to the header this tracer writes; incoming headers are matched
		/// against WSCorIDSOAPHeader.kHeaderName instead.
		/// </summary>
		public const string kCorrelationIdElementName = "WSCorIDSOAPHeader";

		public const string kCorrelationIdAttributeName = "CorID";

		public const string kCorrelationIdNamespace = "http://www.vendor.example/apm";

		private readonly IAgent fAgent;

		public WebServicesCorIDTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject) :
				base(agent, parameters, probe, sampleTracedObject)
		{
			fAgent = agent;
		}

		///<summary> No data accumulator is used by this tracer.</summary>
		protected  override IDataAccumulator createDataAccumulator(string formattedMetricName)
		{
			return null;
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			base.getAgent().IAgent_getModuleFeedback().debug("WebServicesCorIdTracer: StartTrace");
			// The invocation object must be the SoapMessage; this cast runs before
			// ProcessMessage's try block, so a wrong type is not caught there.
			SoapMessage msg = (SoapMessage) data.getInvocationObject();
            ProcessMessage(msg);
		}

		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			base.getAgent().IAgent_getModuleFeedback().debug("WebServicesCorIdTracer: FinishTrace");
		}

		/// <summary> This represent the main logic to modify and retrieve corid header from a
		/// Soap message for a .net client and Server respectively, Operation uses server UUID syntax with
		/// Prefix to construct the outgoing corid header, CorrelationID constructor takes care of the prefixing mechanisum
		/// </summary>
		private void ProcessMessage(SoapMessage message)
		{
			try
			{
				switch (message.Stage)
				{
					case SoapMessageStage.BeforeSerialize: 
						//If it contains a WSCorIDHeader remove it
						getAndRemoveHeader(message.Headers);

						// When corId is null no header is added, but the removal above has still
						// happened, so a header already in the collection is not passed on.
						String corId = new CorrelationId().getOutgoingCorrelationIdStrippedForHeader();
						if (null != corId)
						{
							SoapUnknownHeader soapHeader = new SoapUnknownHeader();
							XmlDocument doc = new XmlDocument();
							
							// Created with no prefix, so the element's Name is the bare element
							// name.
							XmlElement val = doc.CreateElement(kCorrelationIdElementName, kCorrelationIdNamespace);

							XmlAttribute attribute = doc.CreateAttribute(kCorrelationIdAttributeName);
							attribute.Value = corId;
							val.Attributes.Append(attribute);
							soapHeader.Element = val;
							message.Headers.Add(soapHeader);
						}
						base.getAgent().IAgent_getModuleFeedback().debug("WebServicesCorIdTracer: BeforeSerialize CorId : "+corId);
						break;
					case SoapMessageStage.AfterSerialize: 
						base.getAgent().IAgent_getModuleFeedback().debug("WebServicesCorIdTracer: AfterSerialize");
						break;
					case SoapMessageStage.BeforeDeserialize: 
						base.getAgent().IAgent_getModuleFeedback().debug("WebServicesCorIdTracer: BeforeDeserialize");
						break;
					case SoapMessageStage.AfterDeserialize: 
						//Remove the Header In afterDeserialize stage for server side CorrelationID injection
						WSCorIDSOAPHeader corHeader = getAndRemoveHeader(message.Headers);
						// Whether this cache already holds an id decides below between
						// decrementing the count and seeding a new id.
						SharedCrossProcessData crossProcessDataCache = ComponentTracer.staticGetCrossProcessDataCache();
						string opNamespaceName = null;
						string action = message.Action;
						// The namespace is the action up to its last '/', trimmed: "urn:calc/Add"
						// gives "urn:calc", and "Add" with no slash is kept whole.
						if (action != null && action.Length > 0)
						{
							int idx = action.LastIndexOf('/');
							if (idx < 0)
							{
								opNamespaceName = action;
							}
							else
							{
								opNamespaceName = action.Substring(0, idx);
							}
							opNamespaceName = opNamespaceName.Trim();
						}
						// A missing or blank action, or one such as "/Add" whose part before the
						// slash is empty, falls back to the name of the invoked method's declaring
						// type.
						if ((null == opNamespaceName) || ("" == opNamespaceName))
						{
							opNamespaceName = message.MethodInfo.DeclaringType.Name;
							base.getAgent().IAgent_getModuleFeedback().debug("WebServicesCorIdTracer: AfterDeserialize Action is Null - So using type name : "+opNamespaceName);
						}
						base.getAgent().IAgent_getModuleFeedback().debug("WebServicesCorIdTracer: AfterDeserialize opNamespaceName=" + opNamespaceName);
						WSMThreadLocal.insertOpNSIntoThreadContext(opNamespaceName);
						// A cached id is decremented; otherwise a header seeds a CorrelationId
						// from its CorID, or a default one if CorID is null; with no header
						// nothing changes. The constructed objects are not kept, so any effect
						// lies in their constructors.
						if (crossProcessDataCache.getCorrelationID() != null)
						{
							new CorrelationId().decrementCorrelationCount();
						}
						else if (null != corHeader)
						{
							string diCorId = corHeader.CorID;
							if (diCorId != null)
							{
								new CorrelationId(diCorId);
							}
							else
							{
								new CorrelationId();
							}
						}
						break;

					default: 
						break;
				}
			}
			catch (Exception e)
			{
				// Failures are logged and not rethrown, so the SOAP call itself continues.
				base.getAgent().IAgent_getModuleFeedback().error("WebServicesCorIdTracer: Exception Thrown while processing the message. "+e.Message);
				base.getAgent().IAgent_getModuleFeedback().debug(e);
			}
		}

		/// <summary>
		/// Finds the first unknown header whose element Name equals WSCorIDSOAPHeader.kHeaderName
		/// and that has a CorID attribute, copies the value into a new WSCorIDSOAPHeader and
		/// removes that header; it returns null if none matches. A header with the right name but
		/// no CorID is left in place and the scan goes on.
		/// </summary>
		public WSCorIDSOAPHeader getAndRemoveHeader(SoapHeaderCollection headers)
		{
			WSCorIDSOAPHeader corHeader = null;
			bool foundHeader = false;
			IEnumerator it = headers.GetEnumerator();
			while (it.MoveNext())
			{
				SoapHeader header = (SoapHeader)it.Current;
				if (header is SoapUnknownHeader)
				{
					SoapUnknownHeader val = (SoapUnknownHeader)header;
                    string locNameString = val.Element.Name;
					if ( 
                        locNameString.Equals(WSCorIDSOAPHeader.kHeaderName)) 
                    {
                        System.Collections.IEnumerator locAttribIter = val.Element.Attributes.GetEnumerator() ;
                        while (locAttribIter.MoveNext() ) {
                            XmlAttribute locAttribute = (XmlAttribute )locAttribIter.Current;
                            if (locAttribute.Name.Equals(kCorrelationIdAttributeName)) {
                                corHeader = new WSCorIDSOAPHeader();
                                corHeader.CorID = locAttribute.Value;
                                foundHeader = true;
                                break;
                            }
                        }
					}
					if (foundHeader)
					{
						// The loop breaks right after Remove, so the enumerator is never advanced
						// over the changed collection.
						headers.Remove(val);
						break;
					}
				}
			}
			return corHeader;
		}
	}
}
