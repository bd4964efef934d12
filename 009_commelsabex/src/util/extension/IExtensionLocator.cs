namespace com.melsabex.util.extension
{
    /// <summary>
    /// Locates extension proxies.
    /// </summary>
    public interface IExtensionLocator 
    {
        IExtensionProxy[] IExtensionLocator_locateExtensionProxies();
    }
}
