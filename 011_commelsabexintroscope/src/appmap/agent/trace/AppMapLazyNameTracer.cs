/*
 * Application name tracer whose owner lookup tries three sources in a fixed order and keeps the
 * first one that is neither null nor the null instance.
 */
using System;

namespace com.melsabex.introscope.appmap.agent.trace
{
	using IAgent = com.melsabex.introscope.agent.IAgent;
	using InvocationData = com.melsabex.introscope.agent.trace.InvocationData;
	using ProbeIdentification = com.melsabex.introscope.agent.trace.ProbeIdentification;
	using IOSGiClassPlugin = com.melsabex.introscope.agent.activation.IOSGiClassPlugin;
	using IOSGiPlugin = com.melsabex.introscope.agent.activation.IOSGiPlugin;
	using IAppMapOwner = com.melsabex.introscope.spec.server.appmap.IAppMapOwner;
	using AttributeListing = com.melsabex.util.properties.AttributeListing;

	public class AppMapLazyNameTracer : AppMapApplicationNameTracer, IOSGiClassPlugin
	{
		public AppMapLazyNameTracer()
		{
		}

		public AppMapLazyNameTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
		}

		/// <summary>
		/// Order: the parent owner first, then the owner taken from the traced call's invocation
		/// object, then the configured owner. When all three fail, null is returned rather than a
		/// null instance, so callers must check for null.
		/// </summary>
		protected internal override IAppMapOwner getOwner(InvocationData data)
		{
			IAppMapOwner ownerName = getOwnerFromParent();
			if (ownerName != null && !ownerName.isNullInstance())
			{
				return ownerName;
			}

			ownerName = getOwnerFromInvocationObject(data);

			if (ownerName != null && !ownerName.isNullInstance())
			{
				return ownerName;
			}

			ownerName = getOwnerFromConfiguration();

			if (ownerName != null && !ownerName.isNullInstance())
			{
				return ownerName;
			}

			return null;
		}

		public override System.Type getPluginClass()
		{
			return typeof(AppMapLazyNameTracer);
		}


		public override string getName()
		{
			return typeof(AppMapLazyNameTracer).FullName;
		}


	}
}
