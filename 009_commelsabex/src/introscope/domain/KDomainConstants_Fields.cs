namespace com.melsabex.introscope.domain
{
    using com.melsabex.dotnetglue.java.lang;
    
    // Generated from com.melsabex.introscope.domain.KDomainConstants
    public struct KDomainConstants_Fields {
        // Static fields
        // Generated from field.
        public readonly new static string kDomainSeparatorString = @"/";
        
        // Generated from field.
        public readonly new static char kDomainSeparatorChar = '/';
        
        // Generated from field.
        public readonly new static string kSuperDomainName = @"SuperDomain";
    }
}
