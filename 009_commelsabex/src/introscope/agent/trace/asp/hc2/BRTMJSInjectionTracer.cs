/*
 * Writes a JS snippet into the HtmlTextWriter passed as the traced method's first argument
 * whenever a trace starts. The snippet is read from a fixed file path once per constructed tracer
 * and kept in fJSSnippet. If reading fails, the error is logged and the snippet stays empty.
 */
using System;
using System.Web;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.util.properties;
using com.melsabex.util.feedback;
using com.melsabex.introscope.agent.trace.asp.hc2;
using com.melsabex.introscope.agent.trace.cas;
using System.Web.UI;
using System.IO;
using com.melsabex.util;

namespace com.melsabex.introscope.agent.trace.asp.hc2
{
	public class BRTMJSInjectionTracer : ASingleInstanceTracerFactoryHC, ITracer
	{
		private static bool kLogHttpProperties = true;
		private static Module sModule = new Module( "BRTMJSInjectionTracer" );
		private ReentrancyLevel fReentrancyLevel;
		private IAgent fAgent ;
		private bool fDoAppNaming;
		private String fCharEncoding;
		private IndexedProperties fProps;
		private static IConfigurationListener sUrlConfigListener;
		private string fJSSnippet;
		private string sJSSnippetFilePath = "C:\\dotnetagent\\melsabex\\brtmjssnippet.js";
		
		public BRTMJSInjectionTracer( IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject )
			: base( agent, parameters, probe, sampleTracedObject )
		{
			fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kInstance);
			fAgent = agent;
			fProps = fAgent.IAgent_getIndexedProperties();
			// The file is read here only, so later changes to it are not picked up by this
			// instance.
			loadJSSnippetFromFile();
		}

		private void loadJSSnippetFromFile()
		{
			// Set before the read so that a failed read leaves a non-null value for Write.
			fJSSnippet = "";
			try
			{
				fJSSnippet = System.IO.File.ReadAllText(sJSSnippetFilePath);

			}
			catch (Exception e)
			{
				fAgent.IAgent_getModuleFeedback().error(e);
				fAgent.IAgent_getModuleFeedback().error( "Unable to read BRTM JS snippet file :" + sJSSnippetFilePath);
			}
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			injectJSSnippet(data);
		}

		public void injectJSSnippet(InvocationData data)
		{
			getAgent().IAgent_getModuleFeedback().debug(sModule, "Injection Started");
			try
			{
				// A first argument of another type throws InvalidCastException, which is caught
				// and logged at debug level.
				HtmlTextWriter writer = (HtmlTextWriter)data.getInvocationParameterAsObject(0);
				writer.Write(fJSSnippet);
				getAgent().IAgent_getModuleFeedback().debug(sModule, "Injected");

			}
			catch (Exception e)
			{
				getAgent().IAgent_getModuleFeedback().debug(sModule, "Failed to inject", e);
			}
		}
		/// <summary>
		/// Injection happens at start only; nothing is done when the trace finishes.
		/// </summary>
		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
		}

		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return ReentrancyLevel.kNone;
		}

		protected internal override void doOnAbortedTransactionEndTrace(int tracerIndex, IStackElement elementData)
		{
		}

		public override void doOnEndTrace(int tracerIndex, IStackElement elementData, com.melsabex.introscope.agent.trace.cas.ITransactionElement element)
		{
		}

		public override void doOnStartTrace(int tracerIndex, IStackElement elementData, com.melsabex.introscope.agent.trace.cas.ITransactionElement element)
		{
		}

		public override bool ITracerFactory_isShutoff()
		{
			return false;
		}
	}
}
