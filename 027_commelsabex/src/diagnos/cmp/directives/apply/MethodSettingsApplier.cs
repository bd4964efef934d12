using System;
using System.IO;
using com.melsabex.diagnos.cmp.batch;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.methodmatcher;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.diagnos.cmp.tracer;
using com.melsabex.diagnos.cmp.transform;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.classfile;
using com.melsabex.wilyassert;
namespace com.melsabex.diagnos.cmp.directives.apply
{
	/* DO NOT EDIT
	==============================================================
	CLASS: MethodSettingsApplier
	==============================================================
	DESC: Applies compiler/instrumentation settings to a method.
	----------------------------------------------------------------
	*/
	public class MethodSettingsApplier{
		private DGCompilerSettings fSettings;  		 //<DGCompilerSettings>
		private ICompilerLog fLog;  		 //<ICompilerLog>
		private MethodSpanningCache fMethodSpanningCache;  		 //<MethodSpanningCache>
		private IMethodMutator fTargetMethodMutator;  		 //<IMethodMutator>
		private IModeledMethod fTargetMethod;  		 //<IModeledMethod>
		private IModeledClass fTargetClass;  		 //<IModeledClass>
		private bool fModifiedAnything;  		 //<boolean>
		public MethodSettingsApplier(DGCompilerSettings settings,ICompilerLog log,MethodSpanningCache cache,IModeledMethod targetMethod,IMethodMutator targetMethodMutator)//<DGCompilerSettings,ICompilerLog,MethodSpanningCache,IModeledMethod,IMethodMutator>
		{
			Assertion.melsabexAssert(!(log==null));
				
			fSettings=settings;
			fLog=log;
			fMethodSpanningCache=cache;
			fTargetClass=targetMethod.getModeledClass();
			fTargetMethod=targetMethod;
			fTargetMethodMutator=targetMethodMutator;
			fModifiedAnything=false;
		}

		private void noticeModification()//<void,Object>
		{
			fModifiedAnything=true;
		}
		private bool modifiedAnything()//<boolean,Object>
		{
			return fModifiedAnything;
		}

		
		public virtual bool apply()//<boolean,void>
		{
			preflight();
			applyTracerMutations();
			applyTransformationDrivenMutations();
			postflight();
			return modifiedAnything();
		}

		private void preflight()//<void,Object>
		{
			checkIfShouldSkipMethod(fTargetClass,fTargetMethod);
			fTargetMethodMutator.throwIfAlreadyInstrumented(fTargetMethod);
			fTargetMethodMutator.preflight(fSettings,fTargetMethod);
		}

		private void postflight()//<void,Object>
		{
			fTargetMethodMutator.markInstrumented(fSettings,fTargetMethod);
		}

		// For instrumentation of core Java classes, we can't get MODEL information at load time in some cases,
		// so skip this check for now.
		//
		private void checkIfShouldSkipMethod(IModeledClass modeledClass,IModeledMethod modeledMethod)//<void,IModeledClass,IModeledMethod>
		{
		}

		public static void executeBatchMutations(IMutation[] mutations)//<void,IMutation[]>
		{
			for(int i=0; i<mutations.Length; i++)//<int>
			{
				mutations[i].mutate();
			}
		}

		private void applyTransformationDrivenMutations()//<void,Object>
		{
			ListGlue mutations=new ArrayListGlue(); //<List>
			
			IteratorGlue i=fSettings.getTransformationsIterator(); //<Iterator>
			while(i.hasNext())
			{
				ITransformation transformation=(ITransformation)i.next(); //<ITransformation>
				IMutation[] newMutations=transformation.generateMutations(fSettings,fTargetMethod,fTargetMethodMutator); //<IMutation[]>
				appendToList(mutations,newMutations);
			}
			
			IteratorGlue j=((CollectionGlue)mutations).iterator(); //<Iterator>
			while(j.hasNext())
			{
				IMutation nextMutation=(IMutation)j.next(); //<IMutation>
				nextMutation.mutate();
				noticeModification();
			}
		}
		
		private static void appendToList(ListGlue target,object[] newElements)//<void,Object[]>
		{
			for(int i=0; i<newElements.Length; i++)//<int>
			{
				((CollectionGlue)target).add(newElements[i]);
			}
		}

		private void applyTracerMutations()//<void,Object>
		{
			ListGlue tracers=null; //<List>
			tracers=analyzeSettingsAndLogAndComputeTracers();
			mutateForTracers(tracers);
		}
		
		/**
		 * Remembers whether this class passes the flags and filters checks.  This analysis is cached to accelerate
		 * classloading and instrumentation in the general case.
		 *
		 * Method tracers will generate as many mutations as they need to support the function of the tracer.
		 * Some tracers have known ordering dependencies.  The order of mutation generation among all tracers
		 * will match the order in which they are defined in the collection flow.directives files.
		 */
		private ListGlue analyzeSettingsAndLogAndComputeTracers()//<List,Object>
		{
			ListGlue tracers=null; //<List>
    			
			tracers=new ArrayListGlue();
    			
			IMethodSpanningCacheLine methodCacheLine=fMethodSpanningCache.getCacheLine(fTargetClass,fSettings.getTracersCount()); //<IMethodSpanningCacheLine>
    			
			IteratorGlue iter=fSettings.getTracersIterator(); //<Iterator>
			int tracerIdentityHashCode=0; //<int>
    			
			while(iter.hasNext())
			{
				MethodTracer tracer=(MethodTracer)iter.next(); //<MethodTracer>
    				
				bool skipClassForTracerGroup=methodCacheLine.shouldSkipClassForTracerGroup(tracer.getTracerGroup(), this, tracerIdentityHashCode); //<boolean>
				if(!skipClassForTracerGroup)
				{
					bool cacheIndicatesClassMatchesTracer=methodCacheLine.doesTracerMatchClass(tracer,tracerIdentityHashCode); //<boolean>
					if(cacheIndicatesClassMatchesTracer)
					{
						IMethodMatcher matcher=tracer.getMethodMatcher(); //<IMethodMatcher>
	    				
						if(!shouldSkipMethodInClassForTracerGroup(fLog,
							fTargetClass, // 21 April, 2004 - changed from target method to target class.
							fTargetMethod,
							tracer.getTracerGroup()) &&
							!shouldSkipMethodForClass(fLog,
								fTargetClass,
								fTargetMethod))
						{
							bool matches=matcher.IMethodMatcher_matches(fTargetMethod); //<boolean>
							if(matches)
							{
								((CollectionGlue)tracers).add(tracer);
							}
						}
					}
				}
	   			tracerIdentityHashCode++;
			}
			
			fMethodSpanningCache.commitCacheLine(fTargetClass,methodCacheLine);
			
			return tracers;
		}
		
		private void mutateForTracers(ListGlue tracers)//<void,List>
		{
			if(fTargetMethod.hasBytecode() && !((CollectionGlue)tracers).isEmpty()) //25 June 2004 - avoid bad code.
			{
				DGAggregateMethodTracer aggregateTracer=MethodTracerAggregator.aggregate(tracers); //<DGAggregateMethodTracer>
				IMutation mutation=aggregateTracer.newMutation(fTargetMethodMutator,fTargetMethod); //<IMutation>
				
				try
				{
					mutation.mutate();
					noticeModification();
					fLog.ICompilerLog_logMethodTraced(fTargetMethod);
					aggregateTracer.logAggregateMethodTracer(fLog,fTargetMethod);
				}
				catch(DGMethodSkippedException e)
				{
					fLog.ICompilerLog_logSkippedMethod(fTargetMethod.getModeledClass().getClassName(),fTargetMethod.getMethodName());
					return;
				}
				catch(IOException e)
				{
					fLog.ICompilerLog_logMessage(e.Message);
					throw e;
				}
			}
		}
		
		// 02 August, 2004 - converted this old batch implementation Boolean to a per-method bool
		// due to the disappearance of the need for batching and refactoring of the MethodSettingsApplier.
		private bool shouldSkipMethodForClass(ICompilerLog log, IModeledClass targetClass, IModeledMethod method)//<boolean,ICompilerLog,IModeledClass,IModeledMethod>
		{
			MapGlue theMap=fSettings.getFilter().getSkipMethodsForClasses(); //<Map>
			bool lookup=false; //<boolean>
			
			if(theMap!=null)
			{
				SetGlue methods=(SetGlue)theMap.getValue(targetClass.getClassName()); //<Set>
		
				if(methods!=null)
				{
					IteratorGlue iter=((CollectionGlue)methods).iterator(); //<Iterator>
					
					//Using inverse logic here.  Looking for failure.
					while(iter.hasNext() && !lookup)
					{
						IMethodMatcher nextMatcher=(IMethodMatcher)iter.next(); //<IMethodMatcher>
						
						lookup=nextMatcher.IMethodMatcher_matches(method);
					}
				}
			}
			
			return lookup;
		}

		public virtual bool shouldSkipClassForTracerGroup(TracerGroup tracerGroup)//<boolean,TracerGroup>
		{
			return shouldSkipClassForTracerGroup(fLog,fTargetClass,tracerGroup);
		}
		
		private static bool shouldSkipClassForTracerGroup(ICompilerLog log, IModeledClass theClass, TracerGroup tracerGroup)//<boolean,ICompilerLog,IModeledClass,TracerGroup>
		{
			bool skip=false; //<boolean>
			
			if(tracerGroup!=null)
			{
				if(tracerGroup.isEnabled())
				{
					if(tracerGroup.shouldSkipInstrumentationInClass(theClass))
					{
						log.ICompilerLog_logSkippedClassForFlag(tracerGroup.getName().getName());
						skip=true;
					}
				}
				else
				{
					skip=true;
				}
			}
			
			return skip;
		}

		private bool shouldSkipMethodInClassForTracerGroup(ICompilerLog log,
			IModeledClass theClass,
			IModeledMethod theMethod,
			TracerGroup tracerGroup)//<boolean,ICompilerLog,IModeledClass,IModeledMethod,TracerGroup>
		{
			return shouldSkipMethodInClassForTracerGroup(log,theClass,theMethod,false,tracerGroup);
		}
		
		private bool shouldSkipMethodInClassForTracerGroup(
			ICompilerLog log,
			IModeledClass theClass,
			IModeledMethod theMethod,
			bool checkClass,
			TracerGroup tracerGroup)//<boolean,ICompilerLog,IModeledClass,IModeledMethod,boolean,TracerGroup>
		{
			bool skip=false; //<boolean>
    		
			if(tracerGroup!=null)
			{
				if(tracerGroup.isEnabled())
				{
					// Removing this call, because we don't want to skip when we might instrument
					// methods not specifically named in the tracer group.
					if(checkClass && tracerGroup.shouldSkipInstrumentationInClass(theClass))
					{
						log.ICompilerLog_logSkippedClassForFlag(tracerGroup.getName().getName());
						skip=true;
					}
					if(!skip)
					{
						bool checkMethod=tracerGroup.shouldSkipInstrumentationInClassForMethod(theClass,theMethod); //<boolean>
						bool checkFlaggedMethod=tracerGroup.shouldSkipFlaggedMethod(theMethod); //<boolean>
						skip=checkMethod || checkFlaggedMethod;
					}
				}
				else
				{
					skip=true;
				}
			}
			
			return skip;
		}
	};
}
