/*
 * Resolves a file resource whose path is the value of a system property. Status, success and
 * failure are reported through the feedback object's localizer, and null is returned when the
 * property is unset or the file cannot be opened. The contents stream is opened only as a check
 * and is closed again in the finally block, so the caller gets the resource, not the stream.
 */
using System;
using System.IO;
using com.melsabex.wilyassert;
using com.melsabex.util.resource;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.text;
using com.melsabex.util.properties;

namespace com.melsabex.util.finder {
	
	/// <summary>
	/// FileResourceFinder finds a file resource whose name is
	/// given by a system property.
	/// </summary>
	public class FileResourceFinder : IResourceFinder {

		/// <summary>
		/// Name of the system property whose value is the file path.
		/// </summary>
		private string fSystemProperty;

		/// <summary>
		/// Localization key for the kind of resource sought, passed into the attempt and not-found
		/// messages.
		/// </summary>
		private string fResourceToFindNameKey;
		
		/// <summary>
		/// FileResourceFinder 
		/// </summary>
		public FileResourceFinder (string systemProperty, string resourceToFindNameKey) {
			Assertion.melsabexAssert (systemProperty != null);
			Assertion.melsabexAssert (resourceToFindNameKey != null);
			
			fSystemProperty = systemProperty;
			fResourceToFindNameKey = resourceToFindNameKey;
		}

		/// <summary>
		/// Find the file named by the system property.
		///  
		/// uses association keys such as "Resource_Finder_System_Property_Type"
		/// "Resource_Finder_Loader_Attempt_Message"
		/// "Resource_Finder_Succeeded_Message"
		/// "Resource_Finder_Resource_Not_Found_Message"
		/// "Resource_Finder_Failed_Message"
		/// "Resource_Finder_File_Type", 
		/// "Resource_Finder_Loader_System_Property_Attempt_Message"
		/// 
		/// </summary>
		public virtual IResource IResourceFinder_findResource(IResourceFinderFeedback feedback) {
			IResource resource = null;
			
			System.IO.Stream is_Renamed = null;
			string message = "";
			string fileName = null;
			IStringLocalizer localizer = feedback.IResourceFinderFeedback_getStringLocalizer ();
			try {
				message = localizer.IStringLocalizer_getFormattedLocalizedString ("Resource_Finder_Loader_System_Property_Attempt_Message", fResourceToFindNameKey, true, fSystemProperty, false);
				feedback.IResourceFinderFeedback_feedbackStatus (message);
				fileName = SystemGlue.getProperty (fSystemProperty);
				if (fileName != null) {
					message = localizer.IStringLocalizer_getFormattedLocalizedString ("Resource_Finder_Loader_Attempt_Message", "Resource_Finder_File_Type", true, fileName, false);
					feedback.IResourceFinderFeedback_feedbackStatus (message);
					// Creating the resource does not check the file by itself; opening its
					// contents does. A missing or unreadable file therefore throws here, and the
					// catch below returns null.
					resource = new FileBasedResource (fileName);
					//this will force the file system resource to test the file name.

					is_Renamed = resource.IResource_getContents ();
					
					message = localizer.IStringLocalizer_getFormattedLocalizedString ("Resource_Finder_Succeeded_Message", "Resource_Finder_File_Type", true, fileName, false);
					feedback.IResourceFinderFeedback_feedbackSuccess (message);
				}else {
					message = localizer.IStringLocalizer_getFormattedLocalizedString ("Resource_Finder_Resource_Not_Found_Message", fResourceToFindNameKey, true, "Resource_Finder_System_Property_Type", true);
					feedback.IResourceFinderFeedback_feedbackFailure (message);
				}
			}	catch (Exception e) {
				// fileName is still null here if the failure came before the property was read, so
				// the message is built with a null name.
				message = localizer.IStringLocalizer_getFormattedLocalizedString ("Resource_Finder_Failed_Message", fileName, e.GetType().FullName, e.Message);
				feedback.IResourceFinderFeedback_feedbackFailure (message);
				resource = null;
			}finally {
				// Closing is needed because the stream was opened only for the check. An
				// IOException on close is swallowed so that it cannot replace the result already
				// chosen.
				if (is_Renamed != null) {
					try {
						is_Renamed.Close ();
					}catch (System.IO.IOException) {
					}
				}
			}
			return resource;
		}
	}
}
