/*
 * Finds an embedded resource whose name is the value of a system property and proves it usable by
 * parsing its contents as properties. Progress and outcome go to the feedback object as localized
 * messages. Null is returned when the property is unset or when anything in the lookup or parse
 * throws.
 */
using System;
using com.melsabex.wilyassert;
using com.melsabex.util.resource;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.text;
using com.melsabex.util.properties;
namespace com.melsabex.util.finder {
	
	/// <summary>
	/// SystemResourceResourceFinder finds an embedded resource whose name
	/// is given by a system property.
	/// </summary>
	public class SystemResourceResourceFinder : IResourceFinder {

		/// <summary>
		/// System property holding the embedded resource name.
		/// </summary>
		private string fSystemProperty;

		private string fResourceToFindNameKey;
		
		/// <summary>
		/// Return a new SystemResourceResourceFinder.
		/// </summary>
		public SystemResourceResourceFinder (string systemProperty, string resourceToFindNameKey) {
			Assertion.melsabexAssert (resourceToFindNameKey != null);
			Assertion.melsabexAssert (systemProperty != null);
			fSystemProperty = systemProperty; 
			fResourceToFindNameKey = resourceToFindNameKey;
					
		}

		/// <summary>
		/// uses association keys 
		/// "Resource_Finder_System_Property_Type"
		/// "Resource_Finder_System_Property_Attempt_Message"
		/// "Resource_Finder_Loader_Attempt_Message"
		/// "Resource_Finder_Succeeded_Message"
		/// "Resource_Finder_Resource_Not_Found_Message"
		/// "Resource_Finder_Failed_Message"
		/// "Resource_Finder_Embedded_Resource_Type", 
		/// 
		/// </summary>
		public virtual IResource IResourceFinder_findResource(IResourceFinderFeedback feedback) {
			IResource resource = null;
			string message = "";
			string res = null;
			// The localizer is taken from the feedback before the try block, so both failure
			// handlers can format messages with it.
			IStringLocalizer localizer = feedback.IResourceFinderFeedback_getStringLocalizer ();
			try {
				message = localizer.IStringLocalizer_getFormattedLocalizedString ("Resource_Finder_System_Property_Attempt_Message", fResourceToFindNameKey, true, "Resource_Finder_Embedded_Resource_Type", true, fSystemProperty, false);
				feedback.IResourceFinderFeedback_feedbackStatus (message);
				res = SystemGlue.getProperty (fSystemProperty);
				if (res != null) {
					message = localizer.IStringLocalizer_getFormattedLocalizedString ("Resource_Finder_Loader_Attempt_Message", "Resource_Finder_Embedded_Resource_Type", true, res, false);
					feedback.IResourceFinderFeedback_feedbackStatus (message);
					

					// The properties parsed on the next line are thrown away. Loading them only
					// forces the resource to be opened and read, so a missing or malformed
					// resource fails here instead of later in the caller.
					resource = new SystemResourceBasedResource (res, localizer);
					//now check for failure here.
					(new PropertiesGlue ()).load (resource.IResource_getContents ());
					
					message = localizer.IStringLocalizer_getFormattedLocalizedString ("Resource_Finder_Succeeded_Message", "Resource_Finder_Embedded_Resource_Type", true, res, false);
					feedback.IResourceFinderFeedback_feedbackSuccess (message);
				}else {
					// An unset property is a plain miss: it is reported as not found, and resource
					// stays null.
					message = localizer.IStringLocalizer_getFormattedLocalizedString ("Resource_Finder_Resource_Not_Found_Message", fResourceToFindNameKey, true, "Resource_Finder_System_Property_Type", true);
					feedback.IResourceFinderFeedback_feedbackFailure (message);
				}
			}	catch (com.melsabex.util.text.ALocalizableException ex) {
				string failureMessage = ex.ILocalizableException_getLocalizableMessage ().ILocalizableMessage_getLocalizedMessage (localizer);
				feedback.IResourceFinderFeedback_feedbackFailure (localizer.IStringLocalizer_getFormattedLocalizedString ("Resource_Finder_Failed_Message", res, ex.GetType().FullName, failureMessage));
				resource = null;

			} catch (Exception e) {
				message = localizer.IStringLocalizer_getFormattedLocalizedString ("Resource_Finder_Failed_Message", res, e.GetType().FullName, e.Message);
				feedback.IResourceFinderFeedback_feedbackFailure (message);
				resource = null;
			}
			return resource;
		}
		
	}
}
