/*
 * Selects transactions by the value of one named parameter, matched against a glob pattern. At the
 * start of a transaction, shouldCollect checks the parameter map. Once the trace is complete,
 * ITransactionTraceFilter_passesFilter walks the whole component tree instead. Both paths go
 * through matches. Serialization writes the name and then the pattern, and readExternal rebuilds
 * the Glob from that text.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util;
using com.melsabex.util.text;

namespace com.melsabex.introscope.spec.server.transactiontrace
{
	/// <summary>
	/// Passes the transactions in which a named parameter (such as "URL" or "User ID") has a
	/// value matching a glob pattern. The parameters are known when the transaction starts, so
	/// this is a head filter.
	/// </summary>
	public class ParameterValueTransactionTraceFilter : ATransactionTraceFilter
	{
		private const long serialVersionUID = -5719340170223871093L;

		private string fParameterName;

		private Glob fValuePattern;

		/// <summary>Serialization constructor.</summary>
		public ParameterValueTransactionTraceFilter()
		{
		}

		public ParameterValueTransactionTraceFilter(string parameterName, string valuePattern)
		{
			fParameterName = parameterName;
			fValuePattern = new Glob(valuePattern);
		}

		public virtual string getParameterName()
		{
			return fParameterName;
		}

		public virtual string getValuePattern()
		{
			return fValuePattern.getPattern();
		}

		public static int getFilterType()
		{
			return 2;
		}

		public override int ITransactionTraceFilter_getFilterType()
		{
			return getFilterType();
		}

		/// <summary>Whether the parameter is among the given ones with a matching value.</summary>
		public override bool shouldCollect(MapGlue parameters)
		{
			// A value that is not a string becomes null through the as cast, so it fails the
			// filter instead of throwing.
			return parameters != null && matches(parameters.getValue(fParameterName) as string);
		}

		/// <summary>Whether any component of the trace has the parameter with a matching value.</summary>
		public override bool ITransactionTraceFilter_passesFilter(TransactionComponentData root)
		{
			// The tree is walked with an explicit stack rather than recursion. Popping the last
			// entry makes the walk depth-first, taking the last-called child first, and it stops
			// at the first match.
			ListGlue componentStack = new ArrayListGlue();
			componentStack.add(root);
			while (!componentStack.isEmpty())
			{
				TransactionComponentData component = (TransactionComponentData) componentStack.remove(componentStack.size() - 1);
				if (matches(component.getParameterValue(fParameterName)))
				{
					return true;
				}
				for (int i = 0; i < component.getCalledComponentCount(); i++)
				{
					componentStack.add(component.getCalledComponent(i));
				}
			}
			return false;
		}

		private bool matches(string value)
		{
			// A component without the parameter gives null, which is rejected before the glob is
			// consulted.
			return value != null && fValuePattern.matches(value);
		}

		public override bool isHeadFilter()
		{
			return true;
		}

		public override string ITransactionTraceFilter_getLocalizedDescription(IStringLocalizer localizer)
		{
			return fParameterName + " matching " + fValuePattern.getPattern();
		}

		public override string ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer)
		{
			return "with " + fParameterName + " matching " + fValuePattern.getPattern();
		}

		public override void ITransactionTraceFilter_write(DataOutputGlue out_Renamed)
		{
			// The name must be written before the pattern, because readExternal reads the two
			// values in that order.
			out_Renamed.writeUTF(fParameterName);
			out_Renamed.writeUTF(fValuePattern.getPattern());
		}

		public override void writeExternal(ObjectOutputGlue out_Renamed)
		{
			ITransactionTraceFilter_write(out_Renamed);
		}

		public override void readExternal(ObjectInputGlue in_Renamed)
		{
			fParameterName = in_Renamed.readUTF();
			fValuePattern = new Glob(in_Renamed.readUTF());
		}

		public override bool Equals(object obj)
		{
			ParameterValueTransactionTraceFilter other = obj as ParameterValueTransactionTraceFilter;
			// fParameterName must be non-null here, set either by the two-argument constructor or
			// by readExternal.
			return other != null && fParameterName.Equals(other.fParameterName) && fValuePattern.Equals(other.fValuePattern);
		}

		public override int GetHashCode()
		{
			return fParameterName.GetHashCode() ^ fValuePattern.GetHashCode();
		}

		public override string ToString()
		{
			return "[parameterFilter " + fParameterName + " = " + fValuePattern.getPattern() + "]";
		}
	}
}
