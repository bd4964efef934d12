/*
 * Bundles a message with its destination address as public fields; the three-argument constructor
 * also stores an exception from the caller, which otherwise stays null.
 */
using System;
using com.melsabex.isengard.message;
using com.melsabex.isengard.postoffice;
namespace com.melsabex.isengard.postofficehub
{
	
	public sealed class DeliveryItem
	{
		public AMessage fMessage;
		public Address fAddress;
		public Exception fCallerStackTrace;
		
		public DeliveryItem(AMessage message, Address address)
		{
			fMessage = message;
			fAddress = address;
		}
		
		public DeliveryItem(AMessage message, Address address, Exception callerStackTrace)
		{
			fMessage = message;
			fAddress = address;
			fCallerStackTrace = callerStackTrace;
		}
	}
}
