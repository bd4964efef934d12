using com.melsabex.diagnos.cmp.classfile;

namespace com.melsabex.diagnos.cmp.transform
{
    /// <summary>
    ///  Constants shared by implementations of the ITransformation interface.
    ///  </summary>
    public struct ITransformation_Fields
    {
        /// <summary>
        /// One shared empty array serves every caller. With zero elements it holds no state to
        /// change.
        /// </summary>
        public static readonly ITransformation[] kZeroLengthArray = new ITransformation[0];
    }
}
