/*
 * Class-modification exception for a class set as skipped; its single constructor always uses the
 * internal text "Skipped class" and one localizable key.
 */
using System;
using com.melsabex.util.text;
using com.melsabex.diagnos.cmp.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	public class DGSetAsSkippedException : DGClassModificationException
	{
		private const long serialVersionUID = 4145157774589178747L;
		private const String kSkippedClassMessage = "Skipped class";

        public DGSetAsSkippedException()
            : base("Skipped class", new SimpleLocalizableMessage("Diagnos_Exception_Skipped_Class"))
		{
		}
	}
}
