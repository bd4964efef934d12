/*
 * Logs fillInStackTrace as unimplemented and returns the given exception unchanged.
 */
using System;

#pragma warning disable 1591

namespace com.melsabex.dotnetglue.java.lang
{
    public class ThrowableGlue
    {
        public static Exception fillInStackTrace(Exception e)
        {
            AssertionGlue.log_unimplemented("ThrowableGlue::fillInStackTrace");
            return e;
        }
    }
}
