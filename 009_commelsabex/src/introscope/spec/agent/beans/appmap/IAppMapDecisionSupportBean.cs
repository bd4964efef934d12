/*
 * Declares the app map service contract and three helper interfaces. The service builds node and
 * edge structures from host, process, agent and owner data, checks node types and levels, and
 * hands out owner repositories by owner type. Uniqueness is checked in evaluate and revert pairs
 * for cross-process, dependency, node metric and parent-child cases, each taking an
 * IUniqueCandidate. Report methods take an ICallBackOnSent, which gets one flag from onSent.
 * IOwnerRepository holds local and remote owner lists and the last remote owner, each with its own
 * has-check.
 */
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.introscope.spec.server.appmap;
using com.melsabex.introscope.spec.metric;

namespace com.melsabex.introscope.spec.agent.beans.appmap
{
	public interface IAppMapDecisionSupportBean : IMessageService
	{
	   IAppMapStackCollectDataStructure getNode(string host, string process, string agent, string name, string type, string level, bool isPhysical, MapGlue targetProperties, IAppMapOwner owner);
	   IAppMapStackCollectDataStructure getEdge(IAppMapOwner owner, IAppMapStackCollectDataStructure head, IAppMapStackCollectDataStructure tail, IAppMapOwner headOwner, IAppMapOwner tailOwner);

	   bool isNodeTypeValid(string nodeType);
	   bool isParentLevel(string level);


	   IOwnerRepository getCurrentOwnerList(string ownerType);

		/// <summary>
		/// Each evaluate method below is paired with a revert method that takes the same candidate
		/// type.
		/// </summary>
		bool evaluateCrossProcessUniqueness(IUniqueCandidate component);
		void revertCrossProcessUniqueness(IUniqueCandidate component);

		bool evaluateDependencyUniqueness(IUniqueCandidate component);
		void revertDependencyUniqueness(IUniqueCandidate component);

		bool evaluateNodeMetricUniquenes(IUniqueCandidate component);
		void revertNodeMetricUniquenes(IUniqueCandidate component);


		bool evaluateParentChildUniqueness(IUniqueCandidate stringRepresentation);
		void revertParentChildUniqueness(IUniqueCandidate component);

		bool reportMetrics(ICallBackOnSent callback, MapGlue data);
		bool reportEdge(ICallBackOnSent callback, ListGlue data);
		bool reportParentChildRelation(ICallBackOnSent callback, IAppMapStackCollectDataStructure parent, IAppMapStackCollectDataStructure child);

		void startDataStructureAging(long aging);

		void reportEnvironmentInformation(bool b);
	}

	public interface ICallBackOnSent
	{
	   void onSent(bool sucess);
	}

	public interface IOwnerRepository
	{

	   ListGlue getCurrentLocalOwners();
	   void setCurrentLocalOwners(ListGlue value_Renamed);

	   ListGlue getCurrentRemoteOwners();
	   void setCurrentRemoteOwners(ListGlue value_Renamed);

	   IAppMapOwner getLastRemoteOwner();
	   void setLastRemoteOwner(IAppMapOwner owner);

	   bool isEmpty();

	   bool hasRemoteOwners();

	   bool hasLocalOwners();

	   bool hasLastRemoteOwner();

	}


	public interface IUniqueCandidate
	{
	   IUniqueCandidate getMetricEnabledCandidateFromCandidate(string metric);
	   string getMetric();
	}
}
