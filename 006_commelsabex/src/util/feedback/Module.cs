namespace com.melsabex.util.feedback {
	
	/// <summary> Defines symbolic names for all known modules, and gets/sets
	/// the associated logger object for the given module.
	///
	/// </summary>
	public class Module
	{
    /// <summary>
    /// Shared named instances; equality compares names, so a new Module with the same name counts
    /// as equal to these.
    /// </summary>
    public static readonly Module kIsengardMessaging = new Module("IsengardMessaging");
    public static readonly Module kReporting = new Module("Reporting");
    public static readonly Module kAction = new Module("Action");
    private string fModuleName;
    private System.WeakReference fLogger;		
    public Module()
    {
    }
    public Module(string module)
    {
    fModuleName = module;
    }
    public override string ToString()
    {
    return fModuleName;
    }
    public virtual string getName()
    {
    return fModuleName;
    }
    public virtual void setName(string name)
    {
    fModuleName = name;
    }
    public object GetLogger()
    {
    if (fLogger != null)
    {
    return fLogger.Target;
    }
    else
    {
    return null;
    }
    }
    public void SetLogger(object logger)
    {
    // The logger is held weakly, so GetLogger can return null once the logger has been collected.
    fLogger = new System.WeakReference(logger);
    }
    public override bool Equals(object o)
    {
    if (this == o)
    return true;
    Module level = o as Module;
    if (level == null)
    return false;
    // Names are compared ordinally, meaning case and culture matter.
    return System.String.CompareOrdinal(getName(), level.getName()) == 0;
    }
    public override int GetHashCode()
    {
    // The hash code uses the name, matching Equals, so equal Modules have equal hashes.
    return fModuleName == null ? 0 : fModuleName.GetHashCode();
    }
    }
}
