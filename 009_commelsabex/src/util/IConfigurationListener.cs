using com.melsabex.util.properties;

namespace com.melsabex.util
{
    /// <summary>To be informed whenever the underlying configuration is modified.</summary>
    public interface IConfigurationListener 
    {
        void onChange(IndexedProperties newProps);
    }
}
