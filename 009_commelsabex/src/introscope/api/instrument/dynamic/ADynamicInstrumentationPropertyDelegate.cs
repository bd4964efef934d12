using System.Runtime.CompilerServices;

namespace com.melsabex.introscope.api.instrument.dynamic
{
  /// <summary>
  /// <class>ADynamicInstrumentationPropertyDelegate - Lets extensions control properties of Dynamic Instrumentation.</class>
  /// <p>
  /// getClassFileSizeLimit -
  ///    <p>The bytes read from a Class File greater than propertyValue are not used by Dynamic Instrumentation.
  ///    If not set then default of int.MaxValue shall be used.</p>
  /// </p>
  /// </summary>
  public class ADynamicInstrumentationPropertyDelegate
  {
    /// <summary>
    /// Subclasses override this to set a limit. The base returns int.MaxValue, so no limit applies
    /// unless an override lowers it.
    /// </summary>
    public virtual int getClassFileSizeLimit()
{
return int.MaxValue;
}
}
}
