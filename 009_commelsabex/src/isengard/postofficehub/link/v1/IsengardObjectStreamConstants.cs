/*
 * Holds shared constants for an object stream: a current version number, distinct integer tag
 * codes from 64 to 90 naming each kind of encoded item, and two settings read once when the type
 * is initialized.
 */
namespace com.melsabex.isengard.postofficehub.link.v1
{
    public abstract class IsengardObjectStreamConstants
    {
        /// <summary>
        /// Together with the abstract modifier, this private constructor means no instance can be
        /// created and only nested types could derive from it.
        /// </summary>
        private IsengardObjectStreamConstants()
        {
        } // Can't instantiate


        public const int kCurrentVersion = 2;

        /// <summary>
        /// Codes 71 and 73 are unused, so any new tag must avoid every number already listed.
        /// </summary>
        public const int kObjectByID = 64;
        public const int kIIsengardDataByValue = 65;
        public const int kSerializableByValue = 66;
        public const int kNullObject = 67;
        public const int kObjectArray = 68;
        public const int kClassByID = 69;
        public const int kClassByValue = 70;
        public const int kControlObjectStart = 72;
        public const int kControlObjectReset = 74;
        public const int kIntegerArray = 75;
        public const int kBooleanArray = 76;
        public const int kLongArray = 77;
        public const int kDoubleArray = 78;
        public const int kByteArray = 79;
        public const int kFloatArray = 80;
        public const int kShortArray = 81;
        public const int kCharArray = 82;
        public const int kIsengardCachedDataByValue = 83;
        public const int kCachedObjectByID = 84;
        public const int kCachedSerializableByValue = 85;
        public const int kControlObjectResetCache = 86;
        public const int kMethodByValue = 87;
        public const int kMethodByID = 88;
        public const int kStringByID = 89;
        public const int kStringByValue = 90;
        /// <summary>
        /// Fixed when the type initializes, so later changes to this setting are not seen.
        /// </summary>
        public static readonly bool kDebugStream = com.melsabex.dotnetglue.java.lang.BooleanGlue.getBoolean("com.melsabex.isengard.enableDebugStream");
        /// <summary>
        /// Passes 100 as the default value, then unboxes it with intValue.
        /// </summary>
        public static readonly int kStringCacheSize = com.melsabex.dotnetglue.java.lang.IntegerGlue.getInteger("com.melsabex.isengard.stringCacheSize", 100).intValue();
    }
}
