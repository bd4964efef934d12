/*
 * Carries a correlation ID across web service calls in a custom SOAP header. Before an outgoing
 * message is serialized, ProcessMessage swaps any existing header for one holding the current
 * outgoing ID; after an incoming message is deserialized, it strips the header and either keeps
 * the correlation state already cached for this process or starts a CorrelationId from the
 * header's value. Exceptions are swallowed and logged only with debug on.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.webservices.correlation;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.blame;
using com.melsabex.util;

namespace com.melsabex.introscope.agent.trace.webservices.correlation
{
	public class SOAPExtension : SoapExtension
	{
		public const string kCorrelationIdElementName = "WSCorIDSOAPHeader";
		public const string kCorrelationIdAttributeName = "CorID";
		public const string kCorrelationIdNamespace = "http://www.vendor.example/apm";
		private IAgent agent;
		public override void ProcessMessage(SoapMessage message)
		{
			try
			{
                agent = AgentShim.getAgent();
				switch (message.Stage)
				{
					case SoapMessageStage.BeforeSerialize:
						// Removing any header already present means only the one built below goes
						// out.
						getAndRemoveHeader(message.Headers);
						string correlationHeader = (new CorrelationId()).getOutgoingCorrelationIdStrippedForHeader();

						// With no outgoing ID the message is sent without a correlation header.
						if (correlationHeader != null)
						{
							SoapUnknownHeader newHeader = new SoapUnknownHeader();
							XmlDocument doc = new XmlDocument();
							
							// Built by hand as an unknown element with the ID in a CorID
							// attribute, in the namespace WSCorIDSOAPHeader declares.
							XmlElement el = doc.CreateElement(SOAPExtension.kCorrelationIdElementName, 
								SOAPExtension.kCorrelationIdNamespace);

							XmlAttribute attr = doc.CreateAttribute(SOAPExtension.kCorrelationIdAttributeName);
							attr.Value = correlationHeader;
							el.Attributes.Append(attr);
							newHeader.Element = el;

							message.Headers.Add(newHeader);
							
						}
						break;

					case SoapMessageStage.AfterDeserialize:
					{
						// With neither a cached ID nor a header, nothing is created here.
						WSCorIDSOAPHeader corIDHeader = getAndRemoveHeader(message.Headers);
						SharedCrossProcessData sharedData = com.melsabex.introscope.agent.blame.ComponentTracer.staticGetCrossProcessDataCache();
						// The header is still removed above even when cached data wins and it is
						// otherwise ignored.
						if (sharedData.getCorrelationID() != null) //already created a
						{
							new CorrelationId().decrementCorrelationCount();
						}
						else if (corIDHeader != null)  //there was a new one
						{
							String correlationid = corIDHeader.CorID;
							if (correlationid != null)
							{
								new CorrelationId(correlationid);
							}						
							else
								new CorrelationId();
						}
					}
						break;

					case SoapMessageStage.AfterSerialize:
						break;

					case SoapMessageStage.BeforeDeserialize:
						break;
				}
			}
			catch (Exception e)
			{
				if (agent.IAgent_getModuleFeedback().isDebugEnabled())
				{
					agent.IAgent_getModuleFeedback().debug("SoapExtension: ProcessMessage an exception was thrown");
					agent.IAgent_getModuleFeedback().debug(e);
				}
			}
		}

		public override object GetInitializer(Type type)
		{
			return null;
		}

		public override object GetInitializer(LogicalMethodInfo info, SoapExtensionAttribute attribute)
		{
			return null;
		}

		public override void Initialize(Object o)
		{
		}

		/// <summary>
		/// Takes the first unknown header whose element name is kHeaderName and that has a CorID
		/// attribute, copies the value into a new WSCorIDSOAPHeader and removes that header; a
		/// same-named header without the attribute stays. Returns null if none match.
		/// </summary>
		public WSCorIDSOAPHeader getAndRemoveHeader(SoapHeaderCollection headers)
		{
			WSCorIDSOAPHeader header =  null;
			bool found = false;

			foreach (SoapHeader tHead in headers)
			{
				if (tHead is SoapUnknownHeader)
				{
					SoapUnknownHeader uHead = (SoapUnknownHeader)tHead;
					string name =  uHead.Element.Name;
					if (name.Equals(WSCorIDSOAPHeader.kHeaderName))
					{
						foreach (XmlAttribute attr in uHead.Element.Attributes)
						{
							if (attr.Name.Equals(SOAPExtension.kCorrelationIdAttributeName))
							{
								header =  new WSCorIDSOAPHeader();
								header.CorID = attr.Value;
								found =  true;
								break;
							}
						}
					}
					if (found)
					{
						// The collection changes only right before break, so enumeration never
						// resumes on it.
						headers.Remove(uHead);
						break;
					}
				}
			}

			return (header);


		}

	}


	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.vendor.example/apm", IsNullable=false)]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.vendor.example/apm")]
	[Serializable()]
	public class WSCorIDSOAPHeader : SoapHeader
	{
		public static readonly string kHeaderName = "WSCorIDSOAPHeader";
		public const string kHeaderAttributeName = "CorID";

		[System.Xml.Serialization.XmlAttribute(AttributeName="CorID")]
		public String CorID;
	}
}
