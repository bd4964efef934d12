namespace com.melsabex.introscope.properties
{
    using com.melsabex.dotnetglue.java.lang;
    
    // Generated from com.melsabex.introscope.properties.KIntroscopeReleaseStringsKeys
    public struct KIntroscopeReleaseStringsKeys_Fields {
        // Static fields
        // Generated from field.
        public readonly new static string kReleaseStringKey = @"Release_String_Key";
        
        // Generated from field.
        public readonly new static string kBuildNumberStringKey = @"Build_Number_String_Key";
    }
}
