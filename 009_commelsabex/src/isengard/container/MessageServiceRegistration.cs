/*
 * Describes one message service to register: the handler object, the interface type it serves, an
 * optional relative name, security groups, a grouped flag and a flag for prepending the hub name.
 * The three constructors all funnel into the five-argument one, and each leaves the prepend flag
 * false, so it only becomes true through its setter. Equality and hashing compare all six fields,
 * with security groups compared element by element, so registrations built from equal parts behave
 * as the same key in maps and lists.
 */
namespace com.melsabex.isengard.container
{
	using IMessageService = com.melsabex.isengard.messageprimitives.service.IMessageService;

	/// <summary>
	/// Description of a message service that can be registered with a post
	/// office.
	/// 
	/// # There are two ways of controlling the location of the service.  Either
	///   set the entire message service name, or set the relative name and flag
	///   it to get prepended with the hub name.
	/// </summary>
	public class MessageServiceRegistration
	{
		/// <summary>
		/// The security group array is stored by reference, so later changes to the caller's array
		/// show through getSecurityGroups, Equals and GetHashCode.
		/// </summary>
		public MessageServiceRegistration(IMessageService handler, System.Type interfaceClass, string relativeServiceName, string[] securityGroups, bool isGrouped)
		{
			fHandler = handler;
			fInterfaceClass = interfaceClass;
			fSecurityGroups = securityGroups;
			fIsGrouped = isGrouped;
			fRelativeServiceName = relativeServiceName;
			fPrependHubNameToRelativeServiceName = false;
		}

		/// <summary>
		/// Passes a null relative name, which Equals and GetHashCode treat as distinct from any
		/// non-null name, including an empty one.
		/// </summary>
		public MessageServiceRegistration(IMessageService handler, System.Type interfaceClass, string[] securityGroups, bool isGrouped) : this(handler, interfaceClass, null, securityGroups, isGrouped)
		{
		}

		/// <summary>
		/// Fixes the grouped flag to false.
		/// </summary>
		public MessageServiceRegistration(IMessageService handler, System.Type interfaceClass, string relativeServiceName, string[] securityGroups) : this(handler, interfaceClass, relativeServiceName, securityGroups, false)
		{
		}

		public virtual IMessageService getHandler()
		{
			return fHandler;
		}

		public virtual void setRelativeServiceName(string relativeServiceName)
		{
			fRelativeServiceName = relativeServiceName;
		}

		public virtual string getRelativeServiceName()
		{
			return fRelativeServiceName;
		}

		public virtual System.Type getInterfaceClass()
		{
			return fInterfaceClass;
		}

		public virtual bool isGrouped()
		{
			return fIsGrouped;
		}

		public virtual string[] getSecurityGroups()
		{
			return fSecurityGroups;
		}

		public virtual bool isPrependHubNameToRelativeServiceName()
		{
			return fPrependHubNameToRelativeServiceName;
		}

		public virtual void setPrependHubNameToRelativeServiceName(bool prependHubNameToRelativeServiceName)
		{
			fPrependHubNameToRelativeServiceName = prependHubNameToRelativeServiceName;
		}


		/// <summary>
		/// Folds each field into a running value as result = 31 * result + fieldHash, starting from
		/// 1; null fields add 0, and booleans add 1231 for true or 1237 for false. Because setters
		/// change two hashed fields, a registration changed while held in a hash-based collection
		/// will no longer be found under its old hash.
		/// </summary>
		public override int GetHashCode()
		{
			int prime = 31;
			int result = 1;
			result = prime * result + (fHandler == null ? 0 : fHandler.GetHashCode());
			result = prime * result + (fInterfaceClass == null ? 0 : fInterfaceClass.GetHashCode());
			result = prime * result + (fIsGrouped?1231:1237);
			result = prime * result + (fPrependHubNameToRelativeServiceName?1231:1237);
			result = prime * result + (fRelativeServiceName == null ? 0 : fRelativeServiceName.GetHashCode());
			result = prime * result + (hashCode(fSecurityGroups));
			return result;
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			if (obj == null)
			{
				return false;
			}
			// Requires the exact same runtime type, so an instance of a subclass never equals a
			// plain MessageServiceRegistration.
			if (base.GetType() != obj.GetType())
			{
				return false;
			}

			MessageServiceRegistration other = (MessageServiceRegistration) obj;
			if (fHandler == null)
			{
				if (other.fHandler != null)
				{
					return false;
				}
			}
			else if (!fHandler.Equals(other.fHandler))
			{
				return false;
			}
			if (fInterfaceClass == null)
			{
				if (other.fInterfaceClass != null)
				{
					return false;
				}
			}
			else if (!fInterfaceClass.Equals(other.fInterfaceClass))
			{
				return false;
			}
			if (fIsGrouped != other.fIsGrouped)
			{
				return false;
			}
			if (fPrependHubNameToRelativeServiceName != other.fPrependHubNameToRelativeServiceName)
			{
				return false;
			}
			if (fRelativeServiceName == null)
			{
				if (other.fRelativeServiceName != null)
				{
					return false;
				}
			}
			else if (!fRelativeServiceName.Equals(other.fRelativeServiceName))
			{
				return false;
			}
			if (!SupportClass.ArraySupport.Equals(fSecurityGroups, other.fSecurityGroups))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Combines element hashes in order with the same multiplier of 31; a null array gives 0,
		/// an empty array gives 1, and a one-element array holding null gives 31 * 1 + 0 = 31.
		/// </summary>
		private static int hashCode(object[] array)
		{
			int prime = 31;
			if (array == null)
			{
				return 0;
			}
			int result = 1;
			for (int index = 0; index < array.Length; index++)
			{
				result = prime * result + (array[index] == null ? 0 : array[index].GetHashCode());
			}
			return result;
		}

		private IMessageService fHandler;
		private System.Type fInterfaceClass;
		private string[] fSecurityGroups;
		private bool fIsGrouped;
		private string fRelativeServiceName;
		private bool fPrependHubNameToRelativeServiceName;
	}
}
