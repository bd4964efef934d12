/*
 * Holds a transaction component's business process name, business transaction name, component
 * name, description and two BooleanGlue flags in the inherited field map, keyed by constants from
 * IBizDefinitionConstants_Fields. Identity in Equals and GetHashCode rests only on the id.
 * hasChanged compares the stored values of two objects with the same id. Serialization writes a
 * version int after the base class data. A companion wrapper hands an
 * ITransactionComponentUpdatesCallback to the messaging Callback base with a PostOffice.
 */
using System;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using static com.melsabex.apm.spec.tess.beans.bizdefinition.IBizDefinitionConstants_Fields;

namespace com.melsabex.apm.spec.tess.beans.bizdefinition
{
	public class TransactionComponent : ABizObject
	{

		public TransactionComponent()
		{
		}

		/// <summary>
		/// Builds a fresh object and copies the id, names, description, id params and both flags
		/// from tc through the setters; id params go through setIdParamsDeep.
		/// </summary>
		public static TransactionComponent newInstance(TransactionComponent tc)
		{
			TransactionComponent newTc = new TransactionComponent();
			newTc.setId(tc.getId());
			newTc.setBusinessProcessName(tc.getBusinessProcessName());
			newTc.setBusinessTransactionName(tc.getBusinessTransactionName());
			newTc.setDescription(tc.getDescription());
			newTc.setIdParamsDeep(tc.getIdParams());
			newTc.setTransactionComponentName(tc.getTransactionComponentName());
			newTc.setIsIdentifying(tc.getIsIdentifying());
			newTc.setIsResponseBased(tc.getIsResponseBased());
			return newTc;
		}

		public virtual string getBusinessProcessName()
		{
			// Each getter casts the map value, so a value stored under this key with another type
			// throws InvalidCastException here.
			return (string)fields.getValue(kFieldNameBusinessProcessName);
		}

		public virtual void setBusinessProcessName(string businessProcessName)
		{
			fields.put(kFieldNameBusinessProcessName, businessProcessName);
		}

		public virtual string getBusinessTransactionName()
		{
			return (string)fields.getValue(kFieldNameBusinessTransactionName);
		}

		public virtual void setBusinessTransactionName(string businessTransactionName)
		{
			fields.put(kFieldNameBusinessTransactionName, businessTransactionName);
		}

		public virtual string getTransactionComponentName()
		{
			return (string)fields.getValue(kFieldNameTransactionComponentName);
		}

		public virtual void setTransactionComponentName(string transactionComponentName)
		{
			fields.put(kFieldNameTransactionComponentName, transactionComponentName);
		}

		public virtual BooleanGlue getIsIdentifying()
		{
			return (BooleanGlue)fields.getValue(kFieldNameIsIdentifying);
		}

		public virtual void setIsIdentifying(BooleanGlue isIdentifying)
		{
			fields.put(kFieldNameIsIdentifying, isIdentifying);
		}

		public virtual BooleanGlue getIsResponseBased()
		{
			return (BooleanGlue)fields.getValue(kFieldNameIsResponseBased);
		}

		public virtual void setIsResponseBased(BooleanGlue isResponseBased)
		{
			fields.put(kFieldNameIsResponseBased, isResponseBased);
		}

		public override bool Equals(object o)
		{
			if (o == this)
			{
				return true;
			}
			if (o == null || !(o is TransactionComponent))
			{
				return false;
			}

			TransactionComponent tc = (TransactionComponent)o;
			// Only ids are compared, so objects with different names but the same id are equal;
			// getId() must be set on both sides.
			return tc.getId().longValue() == getId().longValue();
		}

		public override int GetHashCode()
		{
			int hash = 437;
			long id = getId().longValue();
			// Folds the high 32 bits into the low ones; the ulong cast makes the shift unsigned.
			// For id 0x100000005 the shift gives 1, the XOR gives 0x100000004, the int cast keeps
			// 4, and the hash is 441.
			hash += (int)(id ^ ((long)( (long)((ulong)id >> 32) )));
			return hash;
		}

		public virtual bool hasChanged(TransactionComponent other)
		{
			// Precondition: other must have the same id, otherwise an exception naming both ids is
			// thrown.
			if (!Equals(other))
			{
				throw new System.Exception("Unequal objects cannot be compared this.id : other.id " + getId() + ":" + other.getId());
			}
			// Base fields are checked first, and the result short-circuits before this class's
			// fields are compared.
			if (base.hasChanged(other))
			{
				return true;
			}
			if (!areObjectsEqual(other.getBusinessProcessName(), getBusinessProcessName()) || !areObjectsEqual(other.getBusinessTransactionName(), getBusinessTransactionName()) || !areObjectsEqual(other.getTransactionComponentName(), getTransactionComponentName()) || !areObjectsEqual(other.getIsIdentifying(), getIsIdentifying()) || !areObjectsEqual(other.getIsResponseBased(), getIsResponseBased()))
			{
				return true;
			}
			return false;
		}

		public override void readExternal(ObjectInputGlue in_Renamed)
		{
			base.readExternal(in_Renamed);
			// The read order must match writeExternal, base data first and then the version int.
			tcVersion = in_Renamed.readInt();
		}

		public override void writeExternal(ObjectOutputGlue out_Renamed)
		{
			base.writeExternal(out_Renamed);
			out_Renamed.writeInt(tcVersion);
		}

		/// <summary>
		/// Defaults to 1 and is replaced by whatever readExternal reads.
		/// </summary>
		private int tcVersion = 1;
	} // end of class TransactionComponent

	public class TransactionComponentUpdatesCallbackWrapper : com.melsabex.isengard.messageprimitives.callback.Callback
	{
		public TransactionComponentUpdatesCallbackWrapper()
		{
		}

		/// <summary>
		/// Registers tcCallback under the ITransactionComponentUpdatesCallback type with the given
		/// post office.
		/// </summary>
		public TransactionComponentUpdatesCallbackWrapper(com.melsabex.isengard.postoffice.PostOffice po, ITransactionComponentUpdatesCallback tcCallback) : base(po, typeof(ITransactionComponentUpdatesCallback), tcCallback)
		{
		}
	}
}
