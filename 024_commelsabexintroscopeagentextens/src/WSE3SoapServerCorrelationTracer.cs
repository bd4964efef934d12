/*
 * Reads a correlation ID from the SOAP header of an incoming WSE3 message and seeds a
 * CorrelationId from it. startTrace takes the envelope from the first invocation parameter and
 * reaches its Header element through the reflection helper invokeMethodOnObject. It then scans the
 * header's child elements for one named WSCorIDSOAPHeader.kHeaderName that carries a non-empty
 * CorID attribute. When any step fails to find such an element, a new CorrelationId is created
 * instead, and finishTrace does nothing.
 */
using System;
using com.melsabex.util.properties;
using com.melsabex.util.feedback;
using com.melsabex.util.container;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.introscope.agent.transactiontrace;
using System.Xml;
using System.Reflection;
using com.melsabex.util;
using com.melsabex.introscope.agent.trace.webservices.correlation;

namespace com.melsabex.introscope.agent.extensions.webservices.trace {
   public class WSE3SoapServerCorrelationTracer : ASingleInstanceTracerFactory {
      private IAgent fAgent;
      public WSE3SoapServerCorrelationTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
         : base(agent, parameters, probe, sampleTracedObject) {
         fAgent = agent;
      }

      public override void ITracer_startTrace(int tracerIndex, InvocationData data) {
         // the first parameter is the soapenvelope
         // the header information is a soap header with name WSCorIDSOAPHeader
         // the element carries the corid attribute with the information
         if (fAgent.IAgent_getModuleFeedback().isDebugEnabled()) {
            fAgent.IAgent_getModuleFeedback().debug("WSE3SoapServerCorrelationTracer: ITracer_startTrace is called.");
         }
         bool header_found = false;
         if (data.hasInvocationParametersAvailable()) {
            if (fAgent.IAgent_getModuleFeedback().isDebugEnabled()) {
               fAgent.IAgent_getModuleFeedback().debug("WSE3SoapServerCorrelationTracer: data.hasInvocationParametersAvailable() ...");
            }
            if (data.getInvocationParameterCount() > 0) {
               if (fAgent.IAgent_getModuleFeedback().isDebugEnabled()) {
                  fAgent.IAgent_getModuleFeedback().debug("WSE3SoapServerCorrelationTracer: data.getInvocationParameterCount() ...");
               }
               object soapEnvelopeObject = data.getInvocationParameterAsObject(0);
               //first parameter is the soapenvelope
               XmlElement soapHeader = soapEnvelopeObject == null ? null : invokeMethodOnObject(soapEnvelopeObject, "get_Header") as XmlElement;
               if (soapEnvelopeObject != null && soapHeader != null && soapHeader.ChildNodes != null) {
                  if (fAgent.IAgent_getModuleFeedback().isDebugEnabled()) {
                     fAgent.IAgent_getModuleFeedback().debug("WSE3SoapServerCorrelationTracer: looping to list headers ...");
                  }
                  for (int iChild = 0; iChild < soapHeader.ChildNodes.Count; iChild++) {
                     // Text, comment and other non-element children cast to null and are skipped.
                     XmlElement childNode = soapHeader.ChildNodes[iChild] as XmlElement;
                     if (childNode != null) {
                        if (fAgent.IAgent_getModuleFeedback().isDebugEnabled()) {
                           // Value is always null for an XmlElement, so this logs only the element
                           // name.
                           fAgent.IAgent_getModuleFeedback().debug("WSE3SoapServerCorrelationTracer: list headers: " + childNode.Name + " = " + childNode.Value);
                        }
                        // Name is the qualified name, so any namespace prefix on the element must
                        // also match kHeaderName.
                        if (childNode.Name == WSCorIDSOAPHeader.kHeaderName) {
                           // GetAttribute returns an empty string when the attribute is absent, so
                           // the empty check is what catches a missing CorID.
                           string header = childNode.GetAttribute("CorID");
                           if (header != null && header != "") {
                              if (fAgent.IAgent_getModuleFeedback().isDebugEnabled()) {
                                 fAgent.IAgent_getModuleFeedback().debug("WSE3SoapServerCorrelationTracer: WSCorIDSOAPHeader found: " + header);
                              }
                              new CorrelationId(header);
                              header_found = true;
                              // The first matching element with a non-empty CorID wins; a match
                              // with an empty attribute lets the loop keep looking.
                              break;
                           }
                        }
                     }
                  }
               }
            }
         }
         // Reached with no parameters, a null envelope, no header element or no usable CorID.
         if (!header_found) {
            // use the default constructor so that a NEW correlation ID is created
            new CorrelationId();
            if (fAgent.IAgent_getModuleFeedback().isDebugEnabled()) {
               fAgent.IAgent_getModuleFeedback().debug("WSE3SoapServerCorrelationTracer: header was null.  hence creating new correlations");
            }
         }
      }

      public override void ITracer_finishTrace(int tracerIndex, InvocationData data) {
      }

      public override bool ITracerFactory_isShutoff() {
         return false;
      }
      public override ReentrancyLevel ITracerFactory_getReentrancyLevel() {
         return ReentrancyLevel.kInstance;
      }

      /// <summary>
      /// Simple reflection utility that invokes a parameterless method by name on an object
      /// </summary>
      /// <param name="object_Renamed">the object to invoke the method on</param>
      /// <param name="methodName">the name of the method</param>
      /// <returns>the method's return value</returns>
      public static object invokeMethodOnObject(object object_Renamed, string methodName) {
         // The empty Type array selects the overload that takes no parameters.
         return invokeMethodOnObject(object_Renamed, methodName, new Type[] { }, new Object[] { });
      }

      /// <summary>
      /// object_Renamed must not be null, since GetType is called on it. GetMethod with these
      /// arguments finds public methods only and gives null when none matches. An exception thrown
      /// by the invoked method arrives wrapped in a TargetInvocationException.
      /// </summary>
      public static object invokeMethodOnObject(object object_Renamed, string methodName, Type[] parameterTypes, Object[] args) {
         Type objectClass;
         objectClass = object_Renamed.GetType();
         MethodInfo method = objectClass.GetMethod(methodName, parameterTypes);
         if (method == null) {
            return null;
         }
         return method.Invoke(object_Renamed, args);
      }
   }
}
