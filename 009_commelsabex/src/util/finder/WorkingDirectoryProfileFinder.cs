using System;
using System.IO;

using com.melsabex.util.properties;

using com.melsabex.wilyassert;
using com.melsabex.util.text;
using com.melsabex.util.io;

namespace com.melsabex.util.finder {
	
	
	/// <summary>
	/// 
	/// Working Directory Level
	/// Localization Note: should be one string.
	/// 
	/// </summary>
	public class WorkingDirectoryProfileFinder : IIndexedPropertiesFinder {
		
		private IStringLocalizer fLocalizer;
		private string fProfileFileName;
		
		public WorkingDirectoryProfileFinder(IStringLocalizer local, string profileFileName) {
			Assertion.melsabexAssert(local != null);
			Assertion.melsabexAssert(profileFileName != null);
			
			fLocalizer = local;
			fProfileFileName = profileFileName;
		}
		
		/// <summary>
		/// Loads the properties from the profile file relative to the working directory.
		/// Returns null when the file cannot be loaded.
		/// </summary>
		public virtual IndexedProperties IIndexedPropertiesFinder_findProperties(IIndexedPropertiesFinderFeedback feedback) {
			IndexedProperties props = null;
			string message = "";
			
			// The canonical path is used only in messages. The file is opened with the name as
			// given, relative to the working directory.
			string fileName = new ExtendedFile (fProfileFileName).safeGetCanonicalPath();
			
			try {
				message = fLocalizer.IStringLocalizer_getFormattedLocalizedString ("Profile_Search_Working_Directory_Attempt_Message", fileName);
				feedback.IIndexedPropertiesFinderFeedback_feedbackStatus(message);
				// The FileStream is not closed in this method.
				props = new IndexedProperties ();
				props.load (new FileStream (fProfileFileName, FileMode.Open, FileAccess.Read));
				message = fLocalizer.IStringLocalizer_getFormattedLocalizedString ("Profile_Search_Working_Directory_Succeeded_Message", fileName);
				// Success is reported through the status channel, not the success channel.
				feedback.IIndexedPropertiesFinderFeedback_feedbackStatus(message);
			}catch (Exception ex) {
				message = fLocalizer.IStringLocalizer_getFormattedLocalizedString ("Profile_Search_Working_Directory_Failed_Message", fileName, ex.GetType().FullName, ex.Message);
				feedback.IIndexedPropertiesFinderFeedback_feedbackFailure(message);
				//hope for the best because our parent may not have a file.
				props = null;
			}
			
			return props;
		}
	}
}
