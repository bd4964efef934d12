/*
 * Resolves localized strings from an ordered list of resource bundles, consulting a shared cache
 * first and then each bundle in the order added; the first bundle holding a key wins. A key found
 * in no bundle is optionally logged, then cached as its own value and returned. Formatting fills
 * the looked-up template with string.Format and falls back to the key on failure. Culture
 * arguments are ignored; bundles are loaded for the current culture when added.
 */
namespace com.melsabex.util.text {
	using com.melsabex.dotnetglue.java.lang;
	using com.melsabex.dotnetglue.java.util;
	using com.melsabex.util.feedback;
	
	public class MultipleResourceBundleStringLocalizer : AStringLocalizer {
		private IModuleFeedbackChannel fFeedback;
		private bool fLogMissingKeys;
		private ListGlue fLocalizedStringsBundleList;
		/// <summary>
		/// Synchronized map from key to resolved text, misses included; nothing here clears it, so
		/// a bundle added later never changes a key already looked up.
		/// </summary>
		private MapGlue fCache;
		
		public MultipleResourceBundleStringLocalizer(IModuleFeedbackChannel moduleFeedback, ClassLoaderGlue classLoaderToUse, string[] fullyQualifiedNames) : this(moduleFeedback, classLoaderToUse, fullyQualifiedNames, true) {
		}
		
		public MultipleResourceBundleStringLocalizer(IModuleFeedbackChannel moduleFeedback, ClassLoaderGlue classLoaderToUse, string[] fullyQualifiedNames, bool logMissingKeys) {
			fFeedback = moduleFeedback;
			fLogMissingKeys = logMissingKeys;
			fLocalizedStringsBundleList = new ArrayListGlue(fullyQualifiedNames.Length);
			makeResourceBundles(classLoaderToUse, fullyQualifiedNames);
			fCache = CollectionsGlue.synchronizedMap(new HashMapGlue());
		}
		
		public virtual IModuleFeedbackChannel getModuleFeedback()
		{
			return fFeedback;
		}
		public virtual bool shouldLogMissingKeys()
		{
			return fLogMissingKeys;
		}
		public virtual void setLogMissingKeys(bool shouldLog)
		{
			fLogMissingKeys = shouldLog;
		}
		
		public virtual void addResourceBundle(string fullyQualifiedName, ClassLoaderGlue classLoaderToUse)
		{
			ResourceBundleGlue localizableString = null;
			try {
				if (classLoaderToUse != null) {
					// The bundle is bound to the culture current at this call, and nothing in this
					// class reloads it when the culture changes.
					localizableString = ResourceBundleGlue.getBundle(fullyQualifiedName, com.melsabex.dotnetglue.CoreCompat.CurrentCulture, classLoaderToUse);
				} else {
					localizableString = ResourceBundleGlue.getBundle(fullyQualifiedName, com.melsabex.dotnetglue.CoreCompat.CurrentCulture);
				}
			} catch (System.Resources.MissingManifestResourceException) {
				// A missing bundle is reported and skipped rather than thrown; other exceptions
				// from getBundle still propagate.
				fFeedback.error("Can't find localization resource: \"" + fullyQualifiedName + "\". Using defaults...");
			}
			if (localizableString != null) {
				// Appended at the end, so it ranks below every bundle added earlier.
				fLocalizedStringsBundleList.add(localizableString);
			}
		}
		
		/// <summary> Instantiates the resource bundles with the given class loader.</summary>
		/// <param name="classLoaderToUse">    The loader to use in creating the bundle
		/// </param>
		/// <param name="fullyQualifiedNames"> The fully qualified names of the bundles to load
		/// </param>
		private void makeResourceBundles(ClassLoaderGlue classLoaderToUse, string[] fullyQualifiedNames)
		{
			for (int i = 0; i < fullyQualifiedNames.Length; i++)
			{
				addResourceBundle(fullyQualifiedNames[i], classLoaderToUse);
			}
		}
		
		public override string getLocalizedString(string key)
		{
			string localizedString = (string)fCache.getValue(key);
			if (localizedString == null)
			{
				IteratorGlue iterator = fLocalizedStringsBundleList.iterator();
				while (iterator.hasNext())
				{
					ResourceBundleGlue bundle = (ResourceBundleGlue)iterator.next();
					
					//Match key and localized string, avoid exception if key doesn't exist in the bundle
					try {
						// Bundles are tried in list order; when two bundles both define a key, the
						// earlier one's text is returned and cached.
						localizedString = bundle.getString(key);
						fCache.put(key, localizedString);
						return localizedString;
					} catch (System.Resources.MissingManifestResourceException) {
						// Only a missing-resource exception moves the search on to the next
						// bundle.
						continue;
					}
				}
				
				
				//Condition - Key not available in any of the bundles
				if (shouldLogMissingKeys())
				{
					getModuleFeedback().error("Can't find localized string: \"" + key + "\".");
					
					//Prints a stack trace
					if (getModuleFeedback().isDebugEnabled())
					{
						ThreadGlue.dumpStack();
					}
				}
				// Caching the key itself means later calls find it in the cache and return it
				// without logging again.
				fCache.put(key, key);
				return key;
			}
			return localizedString;
		}
		
		public override string getFormattedLocalizedString(string key, string[] arguments)
		{
			string result = null;
			string localizedString = getLocalizedString(key);
			try {
				// A null arguments array, or a placeholder such as {2} with only two arguments,
				// throws; either error is logged at verbose level and the raw key, not the
				// template, is returned.
				result = string.Format(localizedString, (object[])arguments);
			} catch (System.ArgumentException e) {
				getModuleFeedback().verbose(e);
			} catch (System.FormatException e) {
				getModuleFeedback().verbose(e);
			}
			if (result == null)
			{	// did not match and Message format was bad, so just return the key.
				result = key;
			}
			return result;
		}
		public virtual void addResourceBundle(string fullyQualifiedName, ClassLoaderGlue classLoaderToUse, System.Globalization.CultureInfo locale)
		{
			// The locale argument is ignored; the bundle is loaded for the current culture.
			addResourceBundle(fullyQualifiedName, classLoaderToUse);
		}
		
		protected internal override string getLocalizedString(System.Globalization.CultureInfo locale, string key)
		{
			return getLocalizedString(key);
		}
		
		public override string getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string[] arguments)
		{
			return getFormattedLocalizedString(key, arguments);
		}
	}
}
