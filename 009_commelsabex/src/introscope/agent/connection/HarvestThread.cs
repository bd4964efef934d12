/*
 * Runs an endless loop that asks the connection manager to harvest data once per harvest interval.
 * The timeslice type moves from initial to first to regular. harvest() keeps looping until the
 * manager returns false or an exception occurs. run then calls it again at once, keeping the
 * current timeslice type. No harvest happens while the queue is not enqueuing commands.
 */
using com.melsabex.introscope.api;
using com.melsabex.util;
using com.melsabex.util.clock;
using com.melsabex.util.container;
using com.melsabex.util.feedback;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using io=System.IO;
using net=System.Net;
using sc=System.ComponentModel;
using System;

using sn= System.Net;
using System.Net.Http;
using System.Threading;

namespace com.melsabex.introscope.agent.connection
{
	/**
	 * The HarvestThread class periodically harvests data
	 * through the server connection manager.
	 */
	internal class HarvestThread : RunnableGlue
	{
		private IModuleFeedbackChannel 	fFeedback;
        private IsengardServerConnectionManager fServerConnectionManager;
		private ReportingQueue fQueue;

		/// <summary>
		/// Starts at initial, so the first harvest after construction sends an initial timeslice.
		/// </summary>
		private int fTimesliceType = IAgentHarvester_Fields.kInitialTimeslice;

		private static Module sModule = new Module("HarvestThread");
	
		/**
		 * Constructor
		 * 
		 * @param connectionManager The server connection manager
		 * @param queue
		 */
		public HarvestThread(IsengardServerConnectionManager connectionManager, 
							 ReportingQueue queue)
		{
			fServerConnectionManager = connectionManager;
			fFeedback = new ModuleFeedbackChannelWrapper(connectionManager.getFeedbackChannel(), sModule);
			fQueue = queue;
		}


		/**
		 * Loop
		 */
		public void run()
		{
			while(true)
			{
				harvest();
			}
		}

		/// <summary>
		/// Harvest
		/// </summary>
		private void harvest()
		{
			try
			{
				bool continue_harvest = true;
				while(continue_harvest)
				{
					long start = MasterClock.currentTimeMillis();

					if(shouldHarvest())
					{
						fFeedback.debug(sModule, "Harvesting slice type: " + fTimesliceType);

						continue_harvest = fServerConnectionManager.harvest(fTimesliceType, shouldHarvestTraces());

						// Trace: initial becomes first, first becomes regular, and regular stays
						// regular unless shouldHarvest resets it.
						if(fTimesliceType == IAgentHarvester_Fields.kInitialTimeslice)
						{
							fTimesliceType = IAgentHarvester_Fields.kFirstTimeslice;
						}
						else if (fTimesliceType == IAgentHarvester_Fields.kFirstTimeslice)
						{
							fTimesliceType = IAgentHarvester_Fields.kRegularTimeslice;
						}
					}
					
					// Sleeps for the rest of the interval. With a 7500 ms interval and a 2000 ms
					// harvest it sleeps 5500 ms. A 9000 ms harvest gives -1500, which is raised to
					// 1. A backward clock jump making elapsed time negative is capped at 7500.
					long timeToSleep = fServerConnectionManager.getAgentHarvestTimeMillis() - (MasterClock.currentTimeMillis() - start);
				
					if(timeToSleep < 1)
					{
						timeToSleep = 1;
					}
					else if(timeToSleep > fServerConnectionManager.getAgentHarvestTimeMillis()) //guard against clock skew
					{
						timeToSleep = fServerConnectionManager.getAgentHarvestTimeMillis();
					}

					Thread.Sleep((int) timeToSleep);
				}

			}
			catch(Exception ex)
			{
				// The exception ends this harvest call, and run re-enters harvest immediately.
				fFeedback.debug("HarvestThread caught throwable while harvesting data", ex);
			}
		}

		private bool shouldHarvest()
		{
			bool shouldHarvest = fQueue.isEnqueuingCommands();
			// A queue waiting for an initial timeslice forces the sequence back to initial, but
			// only once it has reached regular.
			if(shouldHarvest && fTimesliceType == IAgentHarvester_Fields.kRegularTimeslice && fQueue.isWaitingForInitialTimeSlice())
			{
				fTimesliceType = IAgentHarvester_Fields.kInitialTimeslice;
			}
			return shouldHarvest;
		}

		/// <summary>
		/// Returns `true` if the connection is active, `false` otherwise
		/// </summary>
		private bool shouldHarvestTraces()
		{
			// Traces are harvested only while connected. Other data is still harvested regardless.
			return fServerConnectionManager.isConnected();
		}


	}

}
