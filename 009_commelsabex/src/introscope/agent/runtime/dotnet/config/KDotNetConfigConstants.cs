using System;

namespace com.melsabex.introscope.agent.runtime.dotnet.config
{
  /// <summary>
  /// Names used to find the agent's configuration section group and its environment-parameters
  /// element.
  /// </summary>
  public abstract class KDotNetConfigConstants
  {
    /**
     * To allow us to have more than one configuration section handler,
     *  all derived from the same base class, we force each config section to
     *  belong inside a configuration section _group_.
     */
    public const String kAgentConfigSectionGroupName = "com.melsabex.introscope.agent";

    /**
     * Defines the name of the XML Element which has the process environment
     * variables.
     */
    public const String kAgentEnvironmentConfigSectionName = "env.parameters";
  }
}
