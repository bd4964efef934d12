/*
 * Holds the name of the correlation header shared across the agent.
 */
using System;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent
{
  static class SharedResources
  {
    internal static readonly String CorrelationHeaderName = "CorID";
  }


}
