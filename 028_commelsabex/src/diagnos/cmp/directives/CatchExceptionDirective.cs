using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.transform.builder;

/*
*
*  CatchExceptionDirective
*
*  This is an implementation of a directive which inserts the ability of applying rules to 
*  exceptions.  This implementation is an subclass of ADirective.
*
*/
namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class CatchExceptionDirective : ADirective
	{


		public CatchExceptionDirective(string source, int lineNumber)
			: base(source, lineNumber)
		{
		}

		/// <summary>
		/// Creates a new transformation builder on every call, so applying this directive twice
		/// adds the step twice.
		/// </summary>
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			builder.addTransformation(new CatchExceptionTransformationBuilder());
		}

	}
}
