namespace com.melsabex.dotnetglue.java.lang.reference
{
	// this is a part of the cross-language glue and must be available dotnet safe (they can always be disabled there if necessary)
	public class WeakReferenceGlue : ReferenceGlue
	{
		/// <summary>
		/// Tracked by the reaper only when a queue is given.
		/// </summary>
		public WeakReferenceGlue(object target) : base(target)
		{

		}
        public WeakReferenceGlue(object target, ReferenceQueueGlue q) : base(target, q)
        {

        }
	}
}
