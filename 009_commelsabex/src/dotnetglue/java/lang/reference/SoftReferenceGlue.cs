namespace com.melsabex.dotnetglue.java.lang.reference
{
	// this is a part of the cross-language glue and must be available dotnet safe (they can always be disabled there if necessary)
	public class SoftReferenceGlue : ReferenceGlue
	{
		/// <summary>
		/// Same behaviour as WeakReferenceGlue. Nothing here holds the target longer under memory
		/// pressure.
		/// </summary>
		public SoftReferenceGlue(object target) : base(target)
		{

		}
        public SoftReferenceGlue(object target, ReferenceQueueGlue q) : base(target, q)
        {

        }
	}
}
