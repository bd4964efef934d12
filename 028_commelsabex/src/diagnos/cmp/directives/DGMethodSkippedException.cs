/*
 * Class-modification exception for a skipped method; both constructors attach the same localizable
 * user message key.
 */
using System;
using com.melsabex.util.text;
using com.melsabex.diagnos.cmp.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	public class DGMethodSkippedException : DGClassModificationException
	{
		private const long serialVersionUID = 4145157774589178747L;
		private const String kSkippedMethodMessage = "Skipped method";

        public DGMethodSkippedException()
            : base("Skipped method", new SimpleLocalizableMessage("Diagnos_Exception_Method_Skipped"))
		{
		}

        /// <summary>
        /// The caller's text replaces only the internal message; the user-facing key is unchanged.
        /// </summary>
        public DGMethodSkippedException(String message)
            : base(message, new SimpleLocalizableMessage("Diagnos_Exception_Method_Skipped"))
		{
		}
    }
}
