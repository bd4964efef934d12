/*
 * An exception type with only a parameterless constructor, so its instances carry no custom
 * message or inner exception.
 */
namespace com.melsabex.diagnos.cmp.directives
{
    using System;

    public class UnsupportedDGCompilerSettingModificationException : System.Exception
    {

        private const long serialVersionUID = 8776956814258216011L;

        public UnsupportedDGCompilerSettingModificationException() : base()
        {
        }
    }
}
