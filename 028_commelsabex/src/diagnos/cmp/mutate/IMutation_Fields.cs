namespace com.melsabex.diagnos.cmp.mutate {
    public struct IMutation_Fields {
        // never create an array of IMutation objects, use this zero-byte array instead
        public static readonly IMutation[] kZeroLengthArray = new IMutation[0];
    }
}
