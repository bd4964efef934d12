/*
 * Base for directives that record the source and line they came from and apply themselves to a
 * compiler settings builder. The public interface methods forward to protected members. Because
 * the constructor is internal, only types in the same assembly can derive.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.introscope.agent.trace;

namespace com.melsabex.diagnos.cmp.directives
{
	public abstract class ADirective : IDirective
	{
		private string fSource;
		private int fLineNumber;

		protected internal abstract void applyToSettings(CompilerSettingsBuilder builder);

		internal ADirective(string source, int lineNumber)
		{
			fSource = source;
			fLineNumber = lineNumber;
		}

		public string IDirective_getSource()
		{
			return getSource();
		}

		public int IDirective_getLineNumber()
		{
			return getLineNumber();
		}

		public void IDirective_applyToSettings(CompilerSettingsBuilder builder)
		{
			applyToSettings(builder);
		}

		protected internal string getSource()
		{
			return fSource;
		}

		protected internal int getLineNumber()
		{
			return fLineNumber;
		}
	}
}
