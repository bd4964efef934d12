/*
 * Loads a properties profile from a resource stream found through a given type and returns null on
 * any failure. Each attempt, success or failure is reported through the feedback object, with
 * messages taken from the localizer by key. The resource name comes from a system property when it
 * is set; otherwise it is built from the type's full name and the profile file name.
 */
using System;
using System.IO;
using com.melsabex.dotnetglue.java.lang;

using com.melsabex.util.properties;

using com.melsabex.wilyassert;
using com.melsabex.util.text;

namespace com.melsabex.util.finder {
	
	/// <summary>
	/// 
	/// SourceLoaderLevel
	/// Localization Note: should be one string.
	/// 
	/// </summary>
	public class EmbeddedResourceProfileFinder : IIndexedPropertiesFinder {
		
		private IStringLocalizer fLocalizer;
		private string fProfileFileName;
		private string fProfileResourceLocationKey;
		private Type fSourceLoaderClass;
		
		
		
		/// <summary>
		/// Without an explicit type, this class itself is used to locate the resource and to derive
		/// its default path.
		/// </summary>
		public EmbeddedResourceProfileFinder(IStringLocalizer local, string profileFileName, string profileResourceLocationKey) : this(local, profileFileName, profileResourceLocationKey, typeof(EmbeddedResourceProfileFinder)){
		}
		
		public EmbeddedResourceProfileFinder(IStringLocalizer local, string profileFileName, string profileResourceLocationKey, Type sourceLoaderClass) {
			Assertion.melsabexAssert(local != null);
			Assertion.melsabexAssert(profileFileName != null);
			Assertion.melsabexAssert(profileResourceLocationKey != null);
			Assertion.melsabexAssert(sourceLoaderClass != null);
			
			fLocalizer = local;
			fProfileFileName = profileFileName;
			fProfileResourceLocationKey = profileResourceLocationKey;
			fSourceLoaderClass = sourceLoaderClass;
		}
		
		/// <summary>
		/// Loads the properties from an embedded resource, either named by the
		/// resource location property or derived from the source loader class.
		/// Returns null when the resource cannot be loaded.
		/// </summary>
		public virtual IndexedProperties IIndexedPropertiesFinder_findProperties(IIndexedPropertiesFinderFeedback feedback) {
				IndexedProperties props = null;
				string message = "";
				try {
					message = fLocalizer.IStringLocalizer_getLocalizedString ("Profile_Search_Resource_Loader_Attempt_Message");
					feedback.IIndexedPropertiesFinderFeedback_feedbackStatus(message);
					string res = SystemGlue.getProperty (fProfileResourceLocationKey);
					// Only the type name has its dots turned into slashes, because the file name
					// is appended afterwards: type a.b.C with file x.properties gives
					// /a/b/C/x.properties. A name taken from the property is used as given.
					if (res == null) {
						res = "/" + fSourceLoaderClass.FullName + "/";
						res = res.Replace ('.', '/') + fProfileFileName;
					}
					
					try{
						System.IO.Stream input = ClassGlue.getResourceAsStream(fSourceLoaderClass, res);
						// A null stream means there is no such resource, and it is reported as not
						// found rather than thrown.
						if (input != null) {
							props = new IndexedProperties ();
							props.load (input);
							input.Close();
							message = fLocalizer.IStringLocalizer_getFormattedLocalizedString ("Profile_Search_Resource_Loader_Succeeded_Message", res);
							feedback.IIndexedPropertiesFinderFeedback_feedbackSuccess(message);
						} else {
							message = fLocalizer.IStringLocalizer_getFormattedLocalizedString ("Profile_Search_Resource_Loader_Resource_Not_Found_Message", res);
							feedback.IIndexedPropertiesFinderFeedback_feedbackFailure(message);
							props = null;
						}
					}catch (Exception e) {
						message = fLocalizer.IStringLocalizer_getFormattedLocalizedString ("Profile_Search_Resource_Loader_Failed_With_Name_Message", res, e.GetType().FullName, e.Message);
						feedback.IIndexedPropertiesFinderFeedback_feedbackFailure(message);
						props = null;
					}
				}catch (Exception ex) {
					message = fLocalizer.IStringLocalizer_getFormattedLocalizedString ("Profile_Search_Resource_Loader_Failed_No_Name_Message",  ex.GetType().FullName, ex.Message);
					feedback.IIndexedPropertiesFinderFeedback_feedbackFailure(message);
					props = null;
				}
				return props;
		}
	}
}
