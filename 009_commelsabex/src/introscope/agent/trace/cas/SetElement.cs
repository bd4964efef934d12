/*
 * Wraps an ITransactionElement together with a key so that it can sit in a hash-based collection
 * and be found by key alone. Equality and hash code depend only on the key, while navigation,
 * touch and read-time tracking, depth and validity are forwarded to the wrapped element. The
 * subscriber getters, the filter bit and the feature indicant answer null or 0 here instead of
 * forwarding. terminateTransaction, setAgentFeatureIndicant and resetAppMapStamp do nothing, and
 * the publish and remove notifications throw when assertions are enabled.
 */
using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.trace.cas
{
	
	public class SetElement : ITransactionElement
	{
		/// <summary>
		/// The lookup key. It must not be null, because the constructor calls its GetHashCode.
		/// </summary>
		internal System.Object key;
		public ITransactionElement element;
		
		/// <summary>
		/// Cached from the key at construction, so the key's hash must not change afterwards, or
		/// hashed lookups will miss.
		/// </summary>
		internal int hashcode;
	
		public SetElement(System.Object key, ITransactionElement element)
		{
			this.key = key;
			this.element = element;
			hashcode = this.key.GetHashCode();
		}
	
		public override int GetHashCode()
		{
			return hashcode;
		}
	
		/// <summary>
		/// Two wrappers with equal keys are equal even if they wrap different elements, and a
		/// reference-equal key short-circuits the key's Equals.
		/// </summary>
		public override bool Equals(System.Object o)
		{
			if (o == this)
			{
				return true;
			}
			if (o == null)
			{
				return false;
			}
			if (o is SetElement)
			{
				SetElement se = (SetElement) o;
				if (se.key == (System.Object) this.key)
				{
					return true;
				}
				return se.key.Equals(this.key);
			}
			return false;
		}
	
		/// <summary>
		/// Matches a raw key without building a wrapper. key2 must not be null: since key is never
		/// null, a null key2 fails the reference test and its Equals call throws.
		/// </summary>
		public virtual bool equalsObject(System.Object key2)
		{
			if (key2 == (System.Object) this.key)
			{
				return true;
			}
			return key2.Equals(this.key);
		}
	
		public override string ToString()
		{
			return "[" + key + "]" + element;
		}
	
		public virtual ITransactionElement getParent()
		{
			return element.getParent();
		}
	
		public virtual IteratorGlue iterateChildren()
		{
			return element.iterateChildren();
		}
		
		public virtual int countChildren()
		{
			return element.countChildren();
		}
	
		public virtual ITransactionElement goToChild(System.Object key, ITransactionElementProvider provider)
		{
			return element.goToChild(key, provider);
		}
			
		public virtual bool isLastInTransaction()
		{
			return element.isLastInTransaction();
		}
		
		public virtual ITransactionElement goToChildEndTransaction(object key, int tracerIndex, IStackElement data, ITransactionElementProvider provider)
		{
			return element.goToChildEndTransaction(key, tracerIndex, data, provider);
		}
		
		public virtual ITransactionElement goToChildStartTransaction(object key, int tracerIndex, IStackElement data, ITransactionElementProvider provider)
		{
			return element.goToChildStartTransaction(key, tracerIndex, data, provider);
		}
	
		/// <summary>
		/// Deliberately not forwarded, so ending a transaction on the wrapper leaves the wrapped
		/// element untouched.
		/// </summary>
		public virtual void terminateTransaction(System.String endKey)
		{
		}
	
		public virtual bool hasChildren()
		{
			return element.hasChildren();
		}
	
		public virtual ITransactionElement goToChild(System.Object keyToNextStep, IStackElement currentData, ITransactionElementProvider elementProvider)
		{
			// Passes keyToNextStep to the wrapped node.
			return element.goToChild(keyToNextStep, currentData, elementProvider);
		}
	
		/// <returns> the registered ErrorSubscriber in this TransactionElement. If none, will return null. *
		/// </returns>
		public virtual IErrorSubscriber getErrorSubscriber()
		{
			// Returns null instead of asking the wrapped element, so subscribers attached to it
			// are not visible through the wrapper.
			return null;
		}
	
		/// <returns> the registered StallSubscriber in this TransactionElement. If none, will return null. *
		/// </returns>
		public virtual IStallSubscriber getStallSubscriber()
		{
			return null;
		}
	
		/// <returns> the registered FaultSubscriber in this TransactionElement. If none, will return null. *
		/// </returns>
		public virtual IFaultSubscriber getFaultSubscriber()
		{
			return null;
		}
		
		/// <param name="now"> the time that this element was used.
		/// </param>
		public virtual ITransactionElement touch(long now)
		{
			return element.touch(now);
		}
		
		public virtual ITransactionElement touch()
		{
			return element.touch();
		}
		
		public virtual void markReadTime(long readTime)
		{
			element.markReadTime(readTime);
		}
		
		public virtual bool wasTouchedSinceLastReadTime()
		{
			return element.wasTouchedSinceLastReadTime();
		}
	
		/// <returns> the Element in this SetElement.
		/// </returns>
		public virtual ITransactionElement getElement()
		{
			return element;
		}
	
		
		/// <returns> the NextOnEndTransaction element of the Element in this SetElement.
		/// </returns>
		public virtual ITransactionElement getNextOnEndTransaction()
		{
			return element.getNextOnEndTransaction();
		}
	
		/// <summary>
		/// Reports no filter bit rather than the wrapped element's bit.
		/// </summary>
		public virtual long getFilterEnablerBit()
		{
			return 0;
		}
	
		/// <returns> the tick that this element was last used *
		/// </returns>
		public virtual long lastTouched()
		{
			return element.lastTouched();
		}
	
		/// <summary>
		/// Throws only when assertions are enabled; otherwise the call is silently ignored.
		/// </summary>
		public virtual void notifyPublished()
		{
			if (Assertion.isEnabled())
			{
				throw new System.ArgumentException("this method should not be called on a SetElement");
			}
		}
	
		public virtual void notifyRemoved()
		{
			if (Assertion.isEnabled())
			{
				throw new System.ArgumentException("this method should not be called on a SetElement");
			}
		}
	
		public virtual bool isNotValid()
		{
			return element.isNotValid();
		}
	
		public virtual short getDepth()
		{
			return element.getDepth();
		}
		
		public virtual int getAgentFeatureIndicant()
		{
			return 0;
		}

		public virtual void setAgentFeatureIndicant(int agentFeatureIndicant)
		{
		}

		public virtual void  resetAppMapStamp()
		{
		}
	}
}
