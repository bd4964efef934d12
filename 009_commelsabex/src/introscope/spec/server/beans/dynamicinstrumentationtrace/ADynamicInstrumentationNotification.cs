/*
 * Marks a notification as IDynamicInstrumentationNotification through getCharacterizingClass and
 * leaves receiveResult to subclasses.
 */
using System;

namespace com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace
{

	public abstract class ADynamicInstrumentationNotification : ABaseDINotification, IDynamicInstrumentationNotification
	{

		public override Type getCharacterizingClass()
		{
			return typeof(IDynamicInstrumentationNotification);
		}

	}
}
