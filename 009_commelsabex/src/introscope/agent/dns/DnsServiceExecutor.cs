using System;
using System.Net;
using System.Threading;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.feedback;
using com.melsabex.util.properties.hot;
using com.melsabex.util.text;
namespace com.melsabex.introscope.agent.dns
{
	
	//* Provides DNS lookup services for the Agent.  This implementation 
	//* ultimately does a socket-level DNS lookup to resolve the IP address
	//* to a DNS hostname by using DnsQueryProviderDefault.  Since this lookup
	//* process can potentially cause "hangs", this class uses a thread
	//* to wait for the result from DnsQueryProviderDefault.  The #waitInMillisecondsMax
	//* is used to determine how long to wait for the result from DnsQueryProviderDefault.
	//* 
	//* Comparing this class to DnsServiceDirect, this class uses a Thread to 
	//* do the DNS lookup.  
	public class DnsServiceExecutor:IDnsService
	{
		/// <summary>
		/// Log module name used for the executor's wait-time configuration property and its
		/// feedback.
		/// </summary>
		public static readonly Module kDnaServiceExecutor_LogName = new Module("DnsServiceExecutor");
		/// <summary>
		/// Default wait of 200 ms, used until configuration supplies a value and as the property's
		/// default.
		/// </summary>
		public static readonly int kDnsServiceExecutor_WaitInMs_Default = 200;
		
		private readonly IAgent fAgent;
		private readonly IModuleFeedbackChannel fFeedback;
		
		//* The DNS provider to use for the lookups.
		private IDnsRawService fDnsQueryProvider;
		
		//* How long to wait (in ms) before 
		//* giving up on the active DNS lookup and
		//* returning the IP instead (DNS Lookup failed)
		private volatile int fWaitInMillisecondsMax;
		//* The active state of this service.  
		private volatile bool fActive;

		/// <summary>
		/// threadPoolSize is accepted but never read; it is present so the loader can find a
		/// constructor taking (IAgent, IntegerGlue) by reflection.
		/// </summary>
		public DnsServiceExecutor(IAgent agent, IntegerGlue threadPoolSize)
		{
			fAgent = agent;
            // The agent is checked before use because the feedback channel and configuration both
            // come from it.
            if (fAgent == null)
            {
                throw new NullReferenceException("fAgent is null");
            }
            fFeedback = fAgent.IAgent_getModuleFeedback();
		    
			fDnsQueryProvider = new DnsQueryProviderDefault();
			fWaitInMillisecondsMax = kDnsServiceExecutor_WaitInMs_Default;
			// The service starts inactive, so every lookup returns its fallback until start() is
			// called.
			fActive = false;
			// Registering the property here means a configured wait time replaces the default
			// during construction, and later changes arrive through the property's set().
			configureParameters();
		}


		
		private void  configureParameters()
		{
			if (fAgent != null)
			{
				ConfigurationManager configurationManager = fAgent.IAgent_getConfigurationManager();
				// The key matches kDnsServiceWaitInMillisecondsConfigName in DnsServiceLoader; the
				// two must stay in step.
				ConfigurationProperty waitInMillisecondsMax = new ExecutorPositiveIntegerConfigurationProperty(this, "introscope.agent.dns.lookup.max.wait.in.milliseconds", new IntegerGlue(kDnsServiceExecutor_WaitInMs_Default), "Agent_DNS_WaitTime", fFeedback, kDnaServiceExecutor_LogName, fAgent.IAgent_getStringLocalizer());
				configurationManager.add(waitInMillisecondsMax, true);
			}
		}

		//* Private inner class for managing configuration changes.
		//* Since DnsServiceExecutor has a thread, set/get methods
		//* must handle "locking" these threaded variables
		private class ExecutorPositiveIntegerConfigurationProperty:PositiveIntegerConfigurationProperty
		{
			private void  InitBlock(DnsServiceExecutor enclosingInstance)
			{
				this.fServiceExecutor = enclosingInstance;
			}
			
			private DnsServiceExecutor fServiceExecutor;

			public override void  set_Renamed(object value)
			{
				base.set_Renamed(value);
				// Configuration changes land here on whatever thread applies them; the volatile
				// field makes the new wait visible to lookups already running.
				fServiceExecutor.setWaitInMillisecondsMax(((IntegerGlue) value).intValue());
			}
			
			// NOJ General constructor for ConfigurationParameter
			internal ExecutorPositiveIntegerConfigurationProperty(DnsServiceExecutor enclosingInstance, string Param1, IntegerGlue Param2, string Param3, IModuleFeedbackChannel Param4, Module Param5, IStringLocalizer Param6):base(Param1, Param2, Param3, Param4, Param5, Param6)
			{
				InitBlock(enclosingInstance);
			}
		}

		//* Private inner delegate to provide
		//* asynchronous lookup of a hostname by IP address
		private delegate System.String GetHostEntryHandler(System.String ip);
		
		//* Private inner delegate to provide
		//* asynchronous lookup of an IP address by hostname
		private delegate System.Net.IPAddress GetIPAddressHandler(System.String dnsName);

		public virtual bool isActive()
		{
			return fActive;
		}
		
		//* Activates the service.
		public virtual void  start()
		{
			fActive = true;
		}
		
		//* Deactivates the service
		public virtual void  stop()
		{
			fActive = false;
		}
		
		//* Returns the #waitInMillisecondsMax value (ms)
		public int getWaitInMillisecondsMax()
		{
			return fWaitInMillisecondsMax;
		}
		
		//* Sets the #waitInMillisecondsMax value (ms)
		public void  setWaitInMillisecondsMax(int inValue)
		{
			fWaitInMillisecondsMax = inValue;
		}
		
		//* Attempts to get the DNS lookup (via DnsQueryProviderDefault)
		//* bound by #waitInMillisecondsMax; if it fails, ipAddress is 
		//* returned. 
		public virtual System.String getDnsHostNameByIPAddr(System.String ipAddress)
		{
			// When inactive, the input is handed back unchanged, so callers always get a usable
			// string.
			if (!fActive)
			{
				return ipAddress;
			}
			try
			{
				IAsyncResult ar;
				GetHostEntryHandler getHostHandler = new GetHostEntryHandler(fDnsQueryProvider.getDnsHostNameByIPAddr);
				// The lookup runs on a delegate worker so this caller blocks for at most
				// fWaitInMillisecondsMax; with 200 ms a lookup needing 2 s returns ipAddress after
				// 200 ms.
				ar = getHostHandler.BeginInvoke(ipAddress, null, null);

				// On timeout the background lookup is left running and never ended; only the
				// caller stops waiting.
				if (ar.AsyncWaitHandle.WaitOne(fWaitInMillisecondsMax, false)) 
				{
					System.String result = getHostHandler.EndInvoke(ar);
					return result;
				}
				return ipAddress;
			}
			catch (Exception)
			{
				// Any failure, including one rethrown by EndInvoke from the provider, yields the
				// original address string.
				return ipAddress;
			}
		}

		//* Attempts to get the DNS lookup (via DnsQueryProviderDefault)
		//* bound by #waitInMillisecondsMax; if it fails, ipAddress is 
		//* returned. 
		public virtual System.String getDnsHostNameByIPAddr(System.Net.IPAddress ipAddressObj)
		{
            // A null ipAddressObj throws here, before the try block of the string overload can
            // catch it.
            return getDnsHostNameByIPAddr(ipAddressObj.ToString());
		}


        
         // Attempts to get the lookup (via DnsQueryProviderDefault) and returns"null" if it fails
         public virtual IPAddress getIPAddressByDnsHostName(String dnsHostName)
         {
             // The fallback for this direction is null, not the input, so callers must check for
             // null.
             if (!fActive)
             {
                 return null;
             }
             try
             {
                IAsyncResult ar;
                GetIPAddressHandler getIPAddrHandler = new GetIPAddressHandler(fDnsQueryProvider.getIPAddressByDnsHostName);
                ar = getIPAddrHandler.BeginInvoke(dnsHostName, null, null);

                // Same bounded wait as the reverse lookup; a timeout or a failure both return
                // null.
                if (ar.AsyncWaitHandle.WaitOne(fWaitInMillisecondsMax, false))
                {
                    IPAddress result = getIPAddrHandler.EndInvoke(ar);
                    return result;
                }
                return null;
             }
             catch (Exception)
             {
                 return null;
             }
         }

        //* Wrapper around #trimDomain in DnsQueryProviderDefault
        public virtual System.String trimDomain(System.String fqdn)
        {
            return fDnsQueryProvider.trimDomain(fqdn);
        }

	}
	
}
