namespace com.melsabex.util.classfile
{
    /// <summary>Narrowed matching class: exposes candidate keys for a concrete class.</summary>
    public interface INarrowedMatchingClass 
    {
        string[] getPossibleKeys();
    }
}
