/*
 * Static factory for the three agent file events. Addition and modification both take the file's
 * current FileContent. Deletion has no content to read, so it takes the data source instance and
 * resource type instead.
 */
using System;
using com.melsabex.rave.agent.ds.@file;
using com.melsabex.rave.agent.ds.@file.fileSpec;
using ADataSourceCollectionException = com.melsabex.rave.agent.ds.exception.ADataSourceCollectionException;
using RestartCollectionException = com.melsabex.rave.agent.ds.exception.RestartCollectionException;
using StopCollectionException = com.melsabex.rave.agent.ds.exception.StopCollectionException;
using FileContent = com.melsabex.rave.spec.ds.filemonitor.FileContent;
using IDataSourceInstance = com.melsabex.rave.spec.IDataSourceInstance;
using AContentChangeEvent = com.melsabex.rave.spec.AContentChangeEvent;
namespace com.melsabex.rave.agent.ds.file
{
	
	/// <summary>This class is not part of the Agent LiveBench API.</summary>
	public class AgentFileChangeEvent
	{
		 
		public static IAgentContentChangeEvent getAdditionChangeEvent(long detectionTime, AFileSpec fileS, FileContent fileContent)
		{
			return new AgentFileAdditionEvent(detectionTime, fileS, fileContent);
		}
		public static IAgentContentChangeEvent getModificationChangeEvent(long detectionTime, AFileSpec fileS, FileContent fileContent)
		{
			return new AgentFileModificationEvent(detectionTime, fileS, fileContent);
		}
		
		/// <summary>
		/// The deletion event takes the file's full name and owner from the spec itself, because a
		/// removed file has no FileContent.
		/// </summary>
		public static IAgentContentChangeEvent getDeletionChangeEvent(long detectionTime, AFileSpec fileS, IDataSourceInstance dsInstance, System.Type resourceType)
		{
			return new AgentFileDeletionEvent(detectionTime, fileS, dsInstance, resourceType);
		}
	}
	 /// <summary>This class is not part of the Agent LiveBench API.</summary>
	public class AgentFileDeletionEvent:AAgentBasicDeletionEvent
	{
		/// <summary>
		/// Unlike the addition and modification events, this passes no FileCacheEntry to its base,
		/// only the spec and the spec-level deletion event.
		/// </summary>
		internal AgentFileDeletionEvent(long detectionTime, AFileSpec fileS, IDataSourceInstance dsInstance, System.Type resourceType):base(fileS, AContentChangeEvent.getDeletionChangeEvent(detectionTime, dsInstance, fileS.getFullName(), fileS.getFileOwner(), resourceType))
		{
		}
	}
}
