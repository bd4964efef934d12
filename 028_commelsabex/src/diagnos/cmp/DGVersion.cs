/*
 * Builds the product version text two ways: a fixed English prefix with the version number, or
 * localized text looked up by key.
 */
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp
{
    /// <summary>
    ///  Version string read by the administrative utilities.
    // 
    public class DGVersion
    {
        // CONSTANTS
        public const int kDiagnosVersion = 2;
        private const string kDiagnosVersionPrefix = "Diagnos Version ";

        public static string getVersionString()
        {
            // With kDiagnosVersion set to 2 this yields the prefix followed by "2".
            return kDiagnosVersionPrefix + kDiagnosVersion.ToString();
        }

        public static string getVersionString(IStringLocalizer localizer)
        {
            return localizer.IStringLocalizer_getFormattedLocalizedString("Diagnos_Version_Text", kDiagnosVersion.ToString());
        }
    }
}
