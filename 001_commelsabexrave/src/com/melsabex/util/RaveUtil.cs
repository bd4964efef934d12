using com.melsabex.dotnetglue.java.io;
using com.melsabex.util.feedback;
namespace com.melsabex.util {
	/// <summary>
	/// Rave Utilities
	/// </summary>
	public sealed class RaveUtil {

		private RaveUtil() {
		}
		
		/// <summary>
		/// Create a directory if it does not exist
		/// </summary>
		/// <param name="dirName"></param>
		/// <param name="feedback"></param>
		/// <returns>the absolute path to the directory </returns>
		/// <exception cref="System.IO.IOException">
		/// Directory not created
		/// </exception>
		public static string checkCreateMandatoryDirectory(string dirName, IModuleFeedbackChannel feedback) {
			FileGlue dir = new FileGlue(dirName);
			if (!dir.exists() && !dir.mkdirs())
			{
				string message = "Failed creating mandatory directory: " + dirName + "; Path: " + dir.getAbsolutePath();
				feedback.error(message);
				throw new System.IO.IOException(message);
			}
			// The trailing separator lets callers append a file name directly.
			return dir.getAbsolutePath() + System.IO.Path.DirectorySeparatorChar;
		}
	}
}
