using System;
using System.IO;

using com.melsabex.util.properties;

using com.melsabex.wilyassert;
using com.melsabex.util.text;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.util.finder {
	
	
	/// <summary>
	/// 
	/// SystemGlue Environment Level
	/// Localization Note: should be one string.
	/// 
	/// </summary>
	public class SystemEnvironmentProfileFinder : IIndexedPropertiesFinder {
		
		private IStringLocalizer fLocalizer;
		private string fProfilePathKey;
		
		
		public SystemEnvironmentProfileFinder(IStringLocalizer local, string profilePathKey) {
			Assertion.melsabexAssert(local != null);
			Assertion.melsabexAssert(profilePathKey != null);
			
			fLocalizer = local;
			fProfilePathKey = profilePathKey;
		}
		
		/// <summary>
		/// Loads the properties from the file named by the profile path property.
		/// Returns null when the property is not set or the file cannot be loaded.
		/// Localization note: is a single string but must account for the
		/// context: +++Profile_Search_System_Property_Attempt_Message+++,
		/// +++Profile_Search_System_Property_Attempt_With_Value_Message+++,
		/// +++Profile_Search_System_Property_Succeeded_Message+++,
		/// +++Profile_Search_System_Property_Not_Found_Message+++,
		/// +++Profile_Search_System_Property_Failed_Message+++
		/// </summary>
		public virtual IndexedProperties IIndexedPropertiesFinder_findProperties(IIndexedPropertiesFinderFeedback feedback) {
			IndexedProperties props = null;
			string message = "";
			string res = null;
			try {
				message = fLocalizer.IStringLocalizer_getFormattedLocalizedString ("Profile_Search_System_Property_Attempt_Message", fProfilePathKey);
				feedback.IIndexedPropertiesFinderFeedback_feedbackStatus(message);
				// An unset property is reported as not found and returns null without throwing.
				res = SystemGlue.getProperty (fProfilePathKey);
				if (res != null) {
					message = fLocalizer.IStringLocalizer_getFormattedLocalizedString ("Profile_Search_System_Property_Attempt_With_Value_Message", res);
					feedback.IIndexedPropertiesFinderFeedback_feedbackStatus(message);
					

					props = new IndexedProperties ();
					// The FileStream passed to load is not closed in this method.
					props.load (new FileStream (res, FileMode.Open, FileAccess.Read));
					message = fLocalizer.IStringLocalizer_getFormattedLocalizedString ("Profile_Search_System_Property_Succeeded_Message", res);
					feedback.IIndexedPropertiesFinderFeedback_feedbackSuccess(message);
				} else {
					message = fLocalizer.IStringLocalizer_getFormattedLocalizedString ("Profile_Search_System_Property_Not_Found_Message", fProfilePathKey);
					feedback.IIndexedPropertiesFinderFeedback_feedbackFailure(message);
				}
			} catch (Exception ex) {
				// res is null in this message if the failure happened before the property was
				// read.
				message = fLocalizer.IStringLocalizer_getFormattedLocalizedString ("Profile_Search_System_Property_Failed_Message", res, ex.GetType().FullName, ex.Message);
				feedback.IIndexedPropertiesFinderFeedback_feedbackFailure(message);
				//hope for the best because our parent may not have a file.
				props = null;
			}
			
			return props;
		}
	}
}
