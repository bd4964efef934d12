using com.melsabex.diagnos.cmp.directives.builder;
/*
*
*  ADirective
*
*  This is an implementation of a directive, this implementation is an abstract base class for all
*  directives.
*
*/
namespace com.melsabex.diagnos.cmp.directives
{
	/// <summary>
	/// Base for directives: keeps where each one was read from and leaves to subclasses how it
	/// changes the settings.
	/// </summary>
	public abstract class ADirective : IDirective
	{

		private string fSource;
		private int fLineNumber;




		/// <summary>
		/// Internal, so only types in this assembly can derive a directive.
		/// </summary>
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

		/// <summary>
		/// The public interface calls forward to the protected members so subclasses override just
		/// those.
		/// </summary>
		public void IDirective_applyToSettings(CompilerSettingsBuilder builder)
		{
			applyToSettings(builder);
		}

		protected internal abstract void applyToSettings(CompilerSettingsBuilder builder);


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
