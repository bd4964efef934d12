/*
 * Resolves localization keys against an ordered list of resource bundles and formats the resulting
 * patterns with String.Format. The constructor loads each named bundle with the current culture,
 * skipping any that cannot be found. Lookups consult a synchronized cache first, then the bundles
 * in list order. A key that no bundle contains is logged once, cached as itself, and returned
 * unchanged. The locale-taking overloads ignore their locale, so every result reflects the culture
 * in effect when each bundle was loaded.
 */
using System;
using System.Resources;

using com.melsabex.util;
using com.melsabex.util.feedback;

using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;




namespace com.melsabex.util.text
{
	public class MultipleResourceBundleStringLocalizer:AStringLocalizer
	{
		private IModuleFeedbackChannel fFeedback;
		private bool fLogMissingKeys;
		/// <summary>
		/// Bundle order is lookup priority: the first bundle that holds a key supplies its value.
		/// </summary>
		private ListGlue fLocalizedStringsBundleList;
		/// <summary>
		/// Maps each key to its resolved string, or to the key itself if no bundle held it.
		/// </summary>
		private MapGlue fCache;
		
		/// <param name="classLoaderToUse">Used to load the localized properties. Can be <code>null</code>.</param>
		/// <param name="fullyQualifiedNames">E.g. {"com/melsabex/introscope/plugin/agent/Localizable", "com/melsabex/<b>ml4j</b>/agent/Localizable"}</param>
		public MultipleResourceBundleStringLocalizer(IModuleFeedbackChannel moduleFeedback, ClassLoaderGlue classLoaderToUse, System.String[] fullyQualifiedNames): this(moduleFeedback, classLoaderToUse, fullyQualifiedNames, true)
		{
		}
		
		public MultipleResourceBundleStringLocalizer(IModuleFeedbackChannel moduleFeedback, ClassLoaderGlue classLoaderToUse, System.String[] fullyQualifiedNames, bool logMissingKeys)
		{
			fFeedback = moduleFeedback;
			fLogMissingKeys = logMissingKeys;
			fLocalizedStringsBundleList = new ArrayListGlue(fullyQualifiedNames.Length);
			// Bundles load here, before the cache exists, which works only because
			// addResourceBundle never touches the cache.
			makeResourceBundles(classLoaderToUse, fullyQualifiedNames);
			
			// We run the risk of big allocs.... use synch. map...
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
		
		public virtual void  setLogMissingKeys(bool shouldLog)
		{
			fLogMissingKeys = shouldLog;
		}
		
		/// <summary>
		/// A bundle added after lookups have run does not change keys already cached, including
		/// keys cached as missing.
		/// </summary>
		public virtual void  addResourceBundle(System.String fullyQualifiedName, ClassLoaderGlue classLoaderToUse)
		{
			ResourceBundleGlue localizedProps = null;
			try
			{
				if ((System.Object) classLoaderToUse != null)
				{
					localizedProps = ResourceBundleGlue.getBundle(fullyQualifiedName, CoreCompat.CurrentCulture, classLoaderToUse);
				}
				else
				{
					localizedProps = ResourceBundleGlue.getBundle(fullyQualifiedName, CoreCompat.CurrentCulture);
				}
			}
			catch (MissingManifestResourceException)
			{
				// A bundle that fails to load is logged and left out, so later lookups use only
				// the bundles that did load.
				this.fFeedback.error("Can't find localization resource: \"" + fullyQualifiedName + "\". Using defaults...");
			}

            if ((System.Object)localizedProps != null)
            {
                ((CollectionGlue)fLocalizedStringsBundleList).add(localizedProps);
            }
        }
		
		private void  makeResourceBundles(ClassLoaderGlue classLoaderToUse, System.String[] fullyQualifiedNames)
		{
			for (int i = 0; i < fullyQualifiedNames.Length; i++)
			{
				addResourceBundle(fullyQualifiedNames[i], classLoaderToUse);
			}
		}
		
		public override System.String getLocalizedString(System.String key)
		{
			System.String cachedString = (System.String) fCache.getValue(key);
			if ((System.Object) cachedString == null)
			{
				IteratorGlue iter = this.fLocalizedStringsBundleList.iterator();
				while (iter.hasNext())
				{
					ResourceBundleGlue localizer = (ResourceBundleGlue) iter.next();
					try
					{
						cachedString = localizer.getString(key);
						this.fCache.put(key, cachedString);
						return cachedString;
					}
					catch (MissingManifestResourceException)
					{
						// A bundle lacking the key raises this exception, and the search moves on
						// to the next bundle.
						continue;
					}
				}
				
				if (shouldLogMissingKeys())
				{
					getModuleFeedback().error("Can't find localized string: \"" + key + "\".");
					if (getModuleFeedback().isDebugEnabled())
						ThreadGlue.dumpStack();
				}
				
				// Caching the key itself means a repeated miss skips both the bundle search and
				// the error log.
				this.fCache.put(key, key);
				return key;
			}
			
			// we found the localized string (not worth logging)
			return cachedString;
		}
		
		public override System.String getFormattedLocalizedString(System.String key, System.String[] arguments)
		{
			System.String ret = null;
			
			System.String s = getLocalizedString(key);
			try
			{
				// For example, the pattern "Found {0} items" with arguments {"3"} gives "Found 3
				// items". The pattern "{1}" with a single argument throws FormatException, so the
				// method returns the key.
				ret = System.String.Format(s, arguments);
			}
			catch (System.ArgumentException iae)
			{
				getModuleFeedback().verbose(iae);
			}
			catch (System.FormatException fe)
			{
				getModuleFeedback().verbose(fe);
			}
			
			if ((System.Object) ret == null)
				ret = key;
			
			return ret;
		}
		
		public virtual void  addResourceBundle(System.String fullyQualifiedName, ClassLoaderGlue classLoaderToUse, System.Globalization.CultureInfo locale)
		{
			addResourceBundle(fullyQualifiedName, classLoaderToUse);
		}
		
		/// <summary>
		/// The locale is ignored because each bundle was already loaded for the culture in effect
		/// at load time.
		/// </summary>
		protected internal override System.String getLocalizedString(System.Globalization.CultureInfo locale, System.String key)
		{
			return getLocalizedString(key);
		}
		
		public override System.String getFormattedLocalizedString(System.Globalization.CultureInfo locale, System.String key, System.String[] arguments)
		{
			return getFormattedLocalizedString(key, arguments);
		}
	}
}
