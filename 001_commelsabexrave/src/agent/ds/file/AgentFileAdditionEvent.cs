/*
 * Builds the agent-side event for a newly found file from three parts: the file spec, a cache
 * entry that records the file's size, last-modified time and digest, and a spec-level addition
 * event for the same detection time.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.rave.agent.config;
using com.melsabex.rave.agent.ds.@file.fileSpec;
using com.melsabex.rave.agent.ds.exception;
using com.melsabex.rave.spec;
using com.melsabex.rave.spec.ds.filemonitor;
namespace com.melsabex.rave.agent.ds.file
{
	internal class AgentFileAdditionEvent:AAgentBasicEvent
	{
		internal AgentFileAdditionEvent(long detectionTime, AFileSpec fileS, FileContent fileContent):base(fileS, new FileCacheEntry(fileS, fileContent.getSize(), fileContent.getLastModifiedTimestamp(), fileContent.getDigest()), AContentChangeEvent.getAdditionChangeEvent(detectionTime, fileContent))
		{
		}
	}
}
