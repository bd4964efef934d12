/*
 * Declares a transformer, extending ITransformer, that re-instruments classes while the program
 * runs. It exposes the agent and its collaborators through getter and setter pairs: the class
 * redefinition delegate and the directives, dynamic instrumentation, tracer provider and code
 * introspection services. Redefinition can be requested for one class, a class tree, a named group
 * or all classes, and in batches, with a per-class callback where an overload takes one. Filters,
 * class loader verifiers and directive strings are added one at a time.
 */
using System;
using com.melsabex.util.classfile;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.transformer;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;
namespace com.melsabex.introscope.agent.transformer.dynamic
{

	public interface IDynamicInstrumentationTransformer : ITransformer
	{
		IAgent getAgent();

		void setClassRedefinitionDelegate(IClassRedefinitionDelegate instrumentationDelegate);
		IClassRedefinitionDelegate getClassRedefinitionDelegate();

		void setDynamicDirectivesService(IDynamicDirectivesService service);
		IDynamicDirectivesService getDynamicDirectivesService();

		IDynamicInstrumentationService getDynamicInstrumentationService();
		void setDynamicInstrumentationService(IDynamicInstrumentationService service);

		IDynamicInstrumentationFilter getDynamicInstrumentationFilter();

		/// <summary>
		/// Adds the new filter to an existing list of filters that the agent has
		/// </summary>
		void addDynamicInstrumentationFilter(IDynamicInstrumentationFilter filter);
		bool redefineClassTree(IClassName className, IClassRedefinitionCallback callback);
		bool redefineClass(IClassName className, IClassRedefinitionCallback callback);
		bool redefineAll();
		/// <summary>
		/// redefineGroup takes two callbacks: an IRedefinitionCallback that receives one success
		/// flag, and a per-class IClassRedefinitionCallback.
		/// </summary>
		bool redefineGroup(IRedefinitionCallback completionCallback, string group, IClassRedefinitionCallback callback);
		bool redefineAll(IClassRedefinitionCallback callback);
		/// <summary>
		/// The IClassRedefinitionDelegate_ prefix is part of these member names; both overloads
		/// take a batch interval and a batch amount.
		/// </summary>
		bool IClassRedefinitionDelegate_redefineAsynchronously(int batchInterval, int batchAmount);
		bool IClassRedefinitionDelegate_redefineAsynchronously(int batchInterval, int batchAmount, IClassRedefinitionCallback callback);

		Type[] getInstrumentedClasses();
		IRedefinedClassRepository getClasses();
		void deactivate();
		bool initializeDynamicInstrumentation();
		bool checkDynamicInstrumentationDirective(int directiveId, DynamicInstrumentationResult target);
		void getDynamicInstrumentationPBD(IDynamicInstrumentationListener listener, string label, bool permanentOnly);
		ITracerProviderService getTracerProviderService();
		ICodeIntrospectionService getCodeIntrospectionService();
		int getDynamicInstrumentationStatusCode(bool forceRecomputation);
		void executeBootstrapTransform();
		void addClassloaderVerifier(IClassLoaderVerifier c);
		bool addDynamicDirective(string directive);
	}
}
