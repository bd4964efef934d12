/*
 * Builds the agent-side event for a file whose content changed. It works like the addition event
 * and records size, last-modified time and digest in a new cache entry, but it wraps a spec-level
 * modification event instead.
 */
using com.melsabex.rave.agent.ds.@file.fileSpec;
using ADataSourceCollectionException = com.melsabex.rave.agent.ds.exception.ADataSourceCollectionException;
using FileContent = com.melsabex.rave.spec.ds.filemonitor.FileContent;
using AContentChangeEvent = com.melsabex.rave.spec.AContentChangeEvent;
namespace com.melsabex.rave.agent.ds.file
{
	internal class AgentFileModificationEvent:AAgentBasicEvent
	{
		internal AgentFileModificationEvent(long detectionTime, AFileSpec fileS, FileContent fileContent):base(fileS, new FileCacheEntry(fileS, fileContent.getSize(), fileContent.getLastModifiedTimestamp(), fileContent.getDigest()), AContentChangeEvent.getModificationChangeEvent(detectionTime, fileContent))
		{
		}
	}
}
