/*
 * One matching rule: an id with a settable name, pattern text, parameter type, value operation and
 * name operation, plus read-only flags for case-sensitive name and value comparison.
 */
using System;

namespace com.melsabex.introscope.agent.bizdef
{
	public interface IBizRulePattern
	{
		long getId();

		String getName();

		void setName(String name);

		String getPattern();

		void setPattern(String name);

		IBizParameterType getType();

		void setType(IBizParameterType type);

		IBizOperationType getAction();

		void setAction(IBizOperationType action);

		IBizOperationType getNameType();

		void setNameType(IBizOperationType nameType);

		bool getCaseSensitiveName();

		bool getCaseSensitiveValue();
	}
}
