namespace com.melsabex.util.adt.identityMap
{
    /// <summary>Read-only snapshot of a map entry.</summary>
    public interface KeyValue
    {
        object getKey();
        object getValue();
    }
}
