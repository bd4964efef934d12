using System;
using System.Net;

using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.dns
{

	//* Provides DNS lookup services for the Agent.  This implementation 
	//* ultimately does a socket-level DNS lookup to resolve the IP address
	//* to a DNS hostname by using DnsQueryProviderDefault.  This class
	//* is the most basic/direct implementation to DNS lookups and can
	//* potentially cause the process to block due to the extended and
	//* unknown time necessary to do a DNS lookup. 
	//* 
	//* While DnsServiceExecutor is very similar, it differs in two major
	//* ways: 
	//*   1. Has "kill-switch" which can shut off lookup attempts
	//*      quickly and efficiently by using a Thread and
	//*      a timer (ie waitInMillisecondsMax)        
	//*   2. This class uses the DnsQueryProvider class as its "direct"
	//*      DNS lookup provider and DnsServiceExecutor contains
	//*      an instance of DnsQueryProvider and any other DNS providers
	//*      as well.   
	
	public class DnsServiceDirect:IDnsService
	{
		public static readonly Module kDnaServiceDirect_LogName = new Module("DnsServiceDirect");

		// The feedback channel
		private IModuleFeedbackChannel fFeedback;
		// The DNS provider to use for the lookups.
		private IDnsRawService fDnsQueryProvider;
		// The active state of this service.  
		private volatile bool fActive;

		/// <summary>
		/// The feedback channel is stored but not otherwise used; the single-parameter signature is
		/// what the loader looks up by reflection.
		/// </summary>
		public DnsServiceDirect(IModuleFeedbackChannel feedback)
		{
            fFeedback = feedback;
            if (fFeedback == null)
            {
                throw new NullReferenceException("fFeedback is null");
            }
			fDnsQueryProvider = new DnsQueryProviderDefault();
			// Starts inactive, but unlike the executor these lookups never check fActive and
			// always query the provider.
			fActive = false;
		}


        public virtual bool isActive()
        {
            return fActive;
        }

        public virtual void start()
        {
            fActive = true;
        }

        public virtual void stop()
        {
            fActive = false;
        }

        //* Wrapper around #getDnsHostNameByIPAddr in DnsQueryProviderDefault
		public virtual System.String getDnsHostNameByIPAddr(System.String ipAddress)
		{
            // No time limit applies: the caller blocks for as long as the provider takes.
            String result = fDnsQueryProvider.getDnsHostNameByIPAddr(ipAddress);
            return result;
		}

        public virtual System.String getDnsHostNameByIPAddr(System.Net.IPAddress ipAddress)
        {
            String result = fDnsQueryProvider.getDnsHostNameByIPAddr(ipAddress);
            return result;
        }
		
        //* Wrapper around #getIPAddressByDnsHostName in DnsQueryProviderDefault
		public virtual System.Net.IPAddress getIPAddressByDnsHostName(System.String dnsHostName)
		{
            // Whatever the provider returns or throws passes straight to the caller.
            IPAddress result = fDnsQueryProvider.getIPAddressByDnsHostName(dnsHostName);
            return result;
		}

        //* Wrapper around #trimDomain in DnsQueryProviderDefault
        public virtual System.String trimDomain(System.String fqdn)
        {
            return fDnsQueryProvider.trimDomain(fqdn);
        }

		
	}
}
