/*
 * Trace filter that admits a transaction trace only when its "Trace Type" parameter is in a set of
 * type names, with "Normal" used when the parameter is absent. The same test runs on a trace root
 * in passesFilter and on a parameter map in shouldCollect, and isHeadFilter returns true. The set
 * is written as a count followed by one UTF string per entry, and readExternal rebuilds it through
 * readInternal in that order. Equality and hashing depend only on the set's contents.
 */
using System;
using System.Globalization;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.text;
using com.melsabex.introscope.spec.server.transactiontrace;

namespace com.melsabex.introscope.spec.server.transactiontrace
{
	public class TransactionTypesTraceFilter:ATransactionTraceFilter
	{
		private const long serialVersionUID = 1708849648374819947L;
		
		private SetGlue /* <String> */ fTypes;
		
		
		public TransactionTypesTraceFilter():base()
		{
		}
		
		public TransactionTypesTraceFilter(System.String[] types)
		{
			// Duplicates collapse in the set: {"A", "A", "B"} yields two types.
			fTypes = new HashSetGlue(ArraysGlue.asList(types));
		}
		
		public override int ITransactionTraceFilter_getFilterType()
		{
			return 7;
		}
		
		public override bool ITransactionTraceFilter_passesFilter(TransactionComponentData root)
		{
			System.String type = root.getParameterValue("Trace Type");
			// A root with no Trace Type parameter is checked as "Normal", so it passes only if
			// "Normal" was configured.
			type = (type == null)?"Normal":type;
			// Compare with simple types, not the localized type
			return fTypes.contains(type);
		}
		
		public override bool shouldCollect(MapGlue parameters)
		{
			System.String type = (System.String) parameters.getValue("Trace Type");
			// As in the filter check above, a missing type here defaults to "Normal", so the set must
			// hold "Normal" for untyped traces to be collected.
			type = (type == null)?"Normal":type;
			return fTypes.contains(type);
		}
		
		public override bool isHeadFilter()
		{
			return true;
		}
		
		public override System.String ITransactionTraceFilter_getLocalizedDescription(IStringLocalizer localizer)
		{
			return localizer.IStringLocalizer_getFormattedLocalizedString("Transaction_Trace_Trace_Types_Filter_Description_Message", SupportClass.CollectionToString(fTypes));
		}
		
		public override System.String ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer)
		{
			return localizer.IStringLocalizer_getFormattedLocalizedString("Transaction_Trace_Trace_Types_Filter_Status_Bar_Text_Message", SupportClass.CollectionToString(fTypes));
		}
		
		public override System.String ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer, CultureInfo locale)
		{
			return localizer.IStringLocalizer_getFormattedLocalizedString(locale, "Transaction_Trace_Trace_Types_Filter_Status_Bar_Text_Message", SupportClass.CollectionToString(fTypes));
		}
		
		public override void ITransactionTraceFilter_write(DataOutputGlue out_Renamed)
		{
			// The count comes first so readInternal knows how many strings to read; set iteration
			// order may vary, but reading back into a set makes that order irrelevant.
			out_Renamed.writeInt(fTypes.size());
			IteratorGlue /* <String> */ itr = fTypes.iterator();
			while (itr.hasNext())
			{
				out_Renamed.writeUTF((System.String) itr.next());
			}
		}
		
		private void readInternal(DataInputGlue in_Renamed)
		{
			int size = in_Renamed.readInt();
			// A new set replaces any earlier contents rather than merging with them.
			fTypes = new HashSetGlue();
			for (int i = 0; i < size; i++)
			{
				fTypes.add(in_Renamed.readUTF());
			}
		}
		
		public override void writeExternal(ObjectOutputGlue out_Renamed)
		{
			ITransactionTraceFilter_write(out_Renamed);
		}
		
		public override void readExternal(ObjectInputGlue in_Renamed)
		{
			readInternal(in_Renamed);
		}
		
		public override int GetHashCode()
		{
			// XOR of the element hashes does not depend on iteration order, matching set equality;
			// an empty set hashes to 0.
			int hashCode = 0;
			IteratorGlue /* <String> */ itr = fTypes.iterator();
			while (itr.hasNext())
			{
				hashCode ^= itr.next().GetHashCode();
			}
			return hashCode;
		}
		
		public override bool Equals(System.Object o)
		{
			if (o == this)
			{
				return true;
			}
			if (o != null && o is TransactionTypesTraceFilter)
			{
				TransactionTypesTraceFilter filter = (TransactionTypesTraceFilter) o;

				// Equal sizes plus containsAll mean the same contents; a size mismatch or a
				// different type falls through to false.
				if (filter.fTypes.size() == fTypes.size())
				{
					return fTypes.containsAll(filter.fTypes);
				}
			}
			return false;
		}
	}
}
