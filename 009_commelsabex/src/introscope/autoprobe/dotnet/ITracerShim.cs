/*
 * Trace hooks for instrumented calls: load, push indexed parameters, start, finish plainly, with a
 * return value or for a value type, catch exceptions, report trace level.
 */
using System;

namespace com.melsabex.introscope.autoprobe.dotnet
{
	public interface ITracerShim
	{
		void loadTrace();
		void loadTrace(object calledObject);
		void pushTrace(int index, object param);
		void startTrace();
		void finishValueTypeTrace(object calledObject);
		void finishTrace();
		void finishTrace(object returnValue);
		void catchTrace(Exception exception);
		int getTraceLevel();
	}
}
