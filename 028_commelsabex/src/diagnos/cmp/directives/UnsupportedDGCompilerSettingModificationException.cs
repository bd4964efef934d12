/*
 * Exception type adding nothing beyond a serialization identifier constant.
 */
using System;

namespace com.melsabex.diagnos.cmp.directives
{
    public class UnsupportedDGCompilerSettingModificationException : Exception
    {
        private const long serialVersionUID = 8776956814258216011L;
    }
}
