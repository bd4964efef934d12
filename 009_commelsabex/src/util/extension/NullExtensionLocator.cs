namespace com.melsabex.util.extension
{
	/// <summary>
	/// An extension locator that never finds any extension.
	/// </summary>
	public sealed class NullExtensionLocator : IExtensionLocator
	{
		public IExtensionProxy[] IExtensionLocator_locateExtensionProxies()
		{
			// A new empty array is returned on every call, never null, so callers can iterate
			// without checking.
			return new IExtensionProxy[0];
		}
	}
}
