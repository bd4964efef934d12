/*
 * Loads, once per process, the list of event-log source names that LogEventsListener uses to
 * filter its query. GetInstance creates the singleton under a double-checked lock and reads the
 * file. If loading fails it leaves the instance null, so the caller gets null and a later call
 * tries again.
 */
using System;
using System.Collections.Generic;
using com.melsabex.introscope.agent;
using com.melsabex.util.properties;
using com.melsabex.util.feedback;
using com.melsabex.powerpack.SharePoint.agent.monitor.util;

namespace com.melsabex.powerpack.SharePoint.agent.monitor.windowsevent
{
	internal sealed class SPEventsList
	{
		
	
	private List<string> eventSources = null;
	
	private SPEventsList()
	{
	}
	
	private static Module module = new Module("SPEventsList");
	
	private static SPEventsList eventMgr = null;
		
	private static object lok = new object();

	/// <summary>
	/// Creates new instance on firt get, else returns the same
	/// singleton instance hereafter.
	/// </summary>
	/// <returns>SPEventsList</returns>
	public static SPEventsList GetInstance()
	{
		if(eventMgr == null)
		{
			lock(lok)
			{
				if(eventMgr == null)
				{
					eventMgr = new SPEventsList();
					bool loaded = eventMgr.Load();
					if(!loaded) eventMgr = null;
				}
			}
		}
		return eventMgr;
	}

	public List<string> GetEventSources()
	{
		return eventSources;
	}
	
	/// <summary>
	/// Reads the file named by LOCATION_EVENT_SOURCES_LIST and removes carriage returns so both
	/// CRLF and LF files split on \n. Each line is kept trimmed and also echoed to the console.
	/// File-not-found, other I/O and access errors are logged and return false; any other exception
	/// propagates out of GetInstance.
	/// </summary>
	private bool Load()
	{
		string eventSourceFileData = "";
		
		try {
			System.IO.StreamReader sr = null;
			using(sr = new System.IO.StreamReader(SPProperties.GetInstance().LOCATION_EVENT_SOURCES_LIST))
			{
				//We need to base the validations on '\n' char, so removing '\r' char.
				eventSourceFileData = sr.ReadToEnd().Replace("\r", "");
			}
			
			//use C# String class's split method to split lines from file data.
			string[] eventSourcesTemp = eventSourceFileData.Split("\n".ToCharArray());
			
			eventSources = new List<string>();
			foreach(string s in eventSourcesTemp)
			{
				if(s == null) continue;
				
				System.Console.WriteLine(s);
				eventSources.Add(s.Trim());
			}
			try {
			sr.Close();
			}catch(Exception x) {}
			return true;
		} catch(System.IO.FileNotFoundException x)
		{
			IntroscopeLog.Logger.error(module, "File not found - "+SPProperties.GetInstance().LOCATION_EVENT_SOURCES_LIST);
			return false;
		} catch(System.IO.IOException x)
		{
			IntroscopeLog.Logger.error(module, "Unable to read file - "+SPProperties.GetInstance().LOCATION_EVENT_SOURCES_LIST);
			return false;
		} catch(System.UnauthorizedAccessException x)
		{
			IntroscopeLog.Logger.error(module, "Unable to read file - "+SPProperties.GetInstance().LOCATION_EVENT_SOURCES_LIST);
			return false;
		}
	}
	
	}
}
