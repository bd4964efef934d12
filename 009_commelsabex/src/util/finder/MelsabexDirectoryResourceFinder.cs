using System;
using System.IO;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.wilyassert;
using com.melsabex.util.resource;
using com.melsabex.util.io;
using com.melsabex.util.text;

namespace com.melsabex.util.finder {
	
	/// <summary>
	/// Finds a file resource by its file name inside a base directory.
	/// </summary>
	public class MelsabexDirectoryResourceFinder : IResourceFinder {
		private string fDirectoryName;
		private string fFileName;
		private string fResourceToFindNameKey;
		
		/// <summary>
		/// MelsabexDirectoryResourceFinder - 
		/// </summary>
		public MelsabexDirectoryResourceFinder (string baseDirectoryName, string fileName, string resourceToFindNameKey) {
			// The base directory name is not asserted non-null, unlike the file name.
			Assertion.melsabexAssert (resourceToFindNameKey != null);
			Assertion.melsabexAssert (fileName != null);
			
			fDirectoryName = baseDirectoryName;
			fFileName = fileName;
			fResourceToFindNameKey = resourceToFindNameKey;
		}

		/// <summary>
		/// A basedirectoryname of "lib" and a filename of "localization.properties" will
		/// effectively find a file in lib/localization.properties -- relative to the working directory.
		/// 
		/// uses association keys such as
		/// "Resource_Finder_Working_Directory_Attempt_Message"
		/// "Resource_Finder_Succeeded_Message"
		/// "Resource_Finder_Failed_Message"
		/// </summary>
		public virtual IResource IResourceFinder_findResource(IResourceFinderFeedback feedback) {
			IResource file = null;
			string message = "";
			System.IO.Stream is_Renamed = null;
			ExtendedFile topDirFile = new ExtendedFile (fDirectoryName);
			// The path is resolved before the try block, so an exception while building it is not
			// turned into failure feedback and escapes to the caller.
			string fullPath = (new ExtendedFile(topDirFile, fFileName)).safeGetCanonicalPath();
			IStringLocalizer localizer = feedback.IResourceFinderFeedback_getStringLocalizer ();
			try {
				message = localizer.IStringLocalizer_getFormattedLocalizedString ("Resource_Finder_Working_Directory_Attempt_Message",  fResourceToFindNameKey, true, fullPath, false);
				feedback.IResourceFinderFeedback_feedbackStatus (message);
				file = new FileBasedResource (fullPath);
				
				//this will force the file system resource to test the file name.
				is_Renamed = file.IResource_getContents ();
				//at this point, we've found it, and its still there after having been
				//looked at.
				message = localizer.IStringLocalizer_getFormattedLocalizedString ("Resource_Finder_Succeeded_Message", fFileName, fullPath);
				feedback.IResourceFinderFeedback_feedbackSuccess(message);
			}catch (Exception e) {
				message = localizer.IStringLocalizer_getFormattedLocalizedString ("Resource_Finder_Failed_Message",  fResourceToFindNameKey, true, e.GetType().FullName, false, e.Message, false);
				feedback.IResourceFinderFeedback_feedbackFailure (message);
				file = null;
			}finally {
				// The stream was opened only as a check. It is always closed, and any IOException
				// from closing is ignored.
				if (is_Renamed != null) {
					try {
						is_Renamed.Close ();
					}catch (System.IO.IOException) {
					}
				}
			}
			return file;
		}
		
	}
}
