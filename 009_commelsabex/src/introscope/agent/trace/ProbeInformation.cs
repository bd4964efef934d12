using System;
using IFactoryLevelParameterCallback = com.melsabex.introscope.agent.blame.IFactoryLevelParameterCallback;
namespace com.melsabex.introscope.agent.trace
{
	
	/// <summary>
	/// Cached per-probe state: the tracer factories in their required order plus flags derived from
	/// them once at construction.
	/// </summary>
	public sealed class ProbeInformation
	{
		private com.melsabex.util.feedback.Module kModule = new com.melsabex.util.feedback.Module("ProbeInformation");
		
		/// <summary>
		/// This constructor sets only the common factories; fTracerFactories and fCallbacks stay
		/// null, so getTracerCount and the reentrancy checks must not be used on such an instance.
		/// </summary>
		public ProbeInformation(IAgent agent, ProbeIdentification probeIdentification, com.melsabex.introscope.agent.trace.common.ICommonTracerFactory[] tracerFactories)
		{
			fAgent = agent;
			fProbeIdentification = probeIdentification;
			fCommonTracerFactories = tracerFactories;
		}

		/// <summary> Iterate over tracer factory interfaces and superclasses.
		/// 
		/// 
		/// </summary>
		/// <param name="iTracerFactory">the tracer factory whose type is inspected
		/// </param>
		/// <returns> list of the parents and interfaces that can be queried
		/// </returns>
		private System.String getParentsAndInterfaces(ITracerFactory iTracerFactory)
		{
			try
			{
				com.melsabex.dotnetglue.java.util.ArrayListGlue superVector = new com.melsabex.dotnetglue.java.util.ArrayListGlue();
				com.melsabex.dotnetglue.java.util.HashSetGlue classNameSet = new com.melsabex.dotnetglue.java.util.HashSetGlue();
				com.melsabex.dotnetglue.java.util.StackGlue interfaceStack = new com.melsabex.dotnetglue.java.util.StackGlue();
				interfaceStack.add(iTracerFactory.GetType());

				while (!interfaceStack.isEmpty())
				{
					System.Type popInterface = (System.Type) interfaceStack.pop();
					if (!popInterface.IsInterface)
					{
						System.Type superClass = popInterface.BaseType;
						// Stopping at Object keeps the universal base out of the list; a null base
						// type means the top of the hierarchy was reached.
						if (superClass != null && !superClass.Equals(typeof(System.Object)))
						{
							System.String superClassName = superClass.FullName;
							// The set removes duplicate names from the output, but types are still
							// pushed again, so a shared interface may be visited more than once.
							if (classNameSet.add(superClassName))
							{
								superVector.add(superClassName);
							}
							interfaceStack.push(superClass);
						}
					}
					System.Type[] ifs = popInterface.GetInterfaces();
					for (int i = 0; i < ifs.Length; i++)
					{
                        System.String itfName = ifs[i].FullName;
						if (classNameSet.add(itfName))
						{
							superVector.add(itfName);
						}
						interfaceStack.push(ifs[i]);
					}
				}
				return SupportClass.CollectionToString(superVector);
			}
			catch (System.Threading.ThreadInterruptedException e)
			{
				throw e;
			}
			catch (System.Threading.ThreadAbortException tae)
			{
				throw tae;
			}
            catch (System.Exception)
			{
				return "";
			}
		}
		
		public ProbeIdentification getProbeIdentification()
		{
			return fProbeIdentification;
		}
		
		public ITracerFactory[] getTracerFactories()
		{
			return fTracerFactories;
		}
		
		public com.melsabex.introscope.agent.trace.common.ICommonTracerFactory[] getCommonTracerFactories()
		{
			return fCommonTracerFactories;
		}
		
		public int getTracerCount()
		{
			return fTracerFactories.Length;
		}
		
		public bool needsInstanceReentrancy()
		{
			return fNeedsInstanceReentrancy;
		}
		
		public bool needsMethodNameReentrancy()
		{
			return fNeedsMethodNameReentrancy;
		}
		
		/// <summary>
		/// Reports whether any tracer factory asks for the given level; levels compare by reference
		/// because each level is a single instance.
		/// </summary>
		private bool containsReentrancyLevel(ReentrancyLevel desiredReentrancyLevel)
		{
			for (int i = 0; i < fTracerFactories.Length; i++)
			{
				if (fTracerFactories[i] != null && desiredReentrancyLevel == fTracerFactories[i].ITracerFactory_getReentrancyLevel())
				{
					return true;
				}
			}
			return false;
		}
		
		public IFactoryLevelParameterCallback[] getCallbacks()
		{
			return fCallbacks;
		}
		
		/// <summary>
		/// Creates per-invocation data with the frontend and sandwich flags this probe computed in
		/// its constructor.
		/// </summary>
		public InvocationData getExternalTracer(IAgent agent, System.Object tracedObject, bool isOldMode)
		{
			InvocationData data = new InvocationData(agent, this, tracedObject, false);
			data.setContainsFrontendTracer(fContainsFrontendTracer);
			data.initializeForTransactionElements(isOldMode, fHasSandwich);
			return data;
		}
		
		public IAgent getAgent()
		{
			return fAgent;
		}
		
		public bool hasSandwich()
		{
			return fHasSandwich;
		}

		/// <summary>ProbeInformation containts all the information related to the probe as specified in
		/// the pbd and .tpbd file. This object is cached and used for tracing.
		/// </summary>
		private ProbeIdentification fProbeIdentification;
		
		/// <summary>
		/// The array of factories contains "flame- thrower" components first
		/// in the array - that is they show up near the top of the tree when
		/// viewed probe management GUI. The order of the array matters for some of
		/// the traceable, since they cannot be changed at runtime. Once these
		/// traceables are created they will look for the session attributes in
		/// a certain order. The order should be as follows depending upon the
		/// montioring tool being used 	
		///
		///  * For TIM (old mode) 
		///	&lt; flamethrower, ..., TxnInstanceProvider,..&gt;
		///	the order doesnt matter.
		///	 
		///  * For Customers (new mode) 
		///	&lt; CAS, FrontendTracer other tracers ...&gt; 			
		///	Application Flow map &lt;
		///	CAS, ASandwich(TxnInstanceProvide), FrontendTracer other Tracers,.. &gt;
		///
		///	 * CompareApps ( new COMPARE mode )
		///	  &lt; CAS, FrontendTracer other tracers ...&gt; 
		///	  CompareApps diff map different as CompareAppsCAS is added late in the proecss
		/// </summary>
		private ITracerFactory[] fTracerFactories;
		
		private com.melsabex.introscope.agent.trace.common.ICommonTracerFactory[] fCommonTracerFactories;
		private com.melsabex.introscope.agent.blame.IFactoryLevelParameterCallback[] fCallbacks;
		private bool fNeedsInstanceReentrancy;
		private bool fNeedsMethodNameReentrancy;
		private bool fHasSandwich;
		private bool fContainsFrontendTracer;
		private IAgent fAgent;
		
		public ProbeInformation(IAgent agent, ProbeIdentification probeIdentification, ITracerFactory[] tracerFactories)
		{
			fAgent = agent;
			fProbeIdentification = probeIdentification;
			fTracerFactories = tracerFactories;
			// Any non-null agent makes the frontend flag true by itself, so the FrontendTracer
			// check below only matters when the agent is null.
			bool containsFrontendTracer = (agent != null);
			int iTxnSandwichStart = - 1;
			int iSpawnTracerIndex = - 1; // index of tracer after the txn sandwitch
			int iTxnSandwichEnd = - 1;
			// fCallbacks matches fTracerFactories index for index; a slot is null where the
			// factory does not implement the callback interface.
			fCallbacks = new IFactoryLevelParameterCallback[fTracerFactories.Length];
			for (int i = 0; i < fCallbacks.Length; i++)
			{
				if (fTracerFactories[i] != null)
				{
					if (fTracerFactories[i] is IFactoryLevelParameterCallback)
					{
						fCallbacks[i] = (IFactoryLevelParameterCallback) fTracerFactories[i];
					}
					if (fTracerFactories[i] is FrontendTracer)
					{
						containsFrontendTracer = true;
					}
					// The first transaction-instance provider marks the sandwich start; each later
					// one moves the end, so the end ends up at the last provider.
					if (tracerFactories[i] is com.melsabex.introscope.agent.trace.cas.ITransactionInstanceProvider)
					{
						if (iTxnSandwichStart < 0)
							iTxnSandwichStart = i;
						else
							iTxnSandwichEnd = i;
					}
					// Records the first single-instance factory that follows the sandwich start.
					if (tracerFactories[i] is ASingleInstanceTracerFactory && iSpawnTracerIndex < 0 && iTxnSandwichStart >= 0)
						iSpawnTracerIndex = i;
				}
			}
			// A sandwich needs two providers with a single-instance factory between them. Example:
			// providers at 1 and 4 and a single-instance factory at 2 give true; with the factory
			// at 5 the result is false.
			fHasSandwich = iTxnSandwichStart >= 0 && iTxnSandwichEnd > 0 && iSpawnTracerIndex > 0 && iTxnSandwichEnd > iSpawnTracerIndex;
			fNeedsInstanceReentrancy = containsReentrancyLevel(ReentrancyLevel.kInstance);
			fNeedsMethodNameReentrancy = containsReentrancyLevel(ReentrancyLevel.kMethodName);
			fContainsFrontendTracer = containsFrontendTracer;
		}
	}
}
