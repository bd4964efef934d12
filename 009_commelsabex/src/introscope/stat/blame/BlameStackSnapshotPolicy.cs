namespace com.melsabex.introscope.stat.blame
{
	/// <summary> <p> The BlameStackSnapshotPolicy tracks three values of policies:
	/// <ul>
	/// <li> No Blame</li>
	/// <li> One Level of Blame</li>
	/// <li> Full Blame</li>
	/// </ul>
	/// </p>
	/// 
	/// <p> A gatherer will trace its parentage as far as it can it indeed
	/// a policy or all of its possible ancestors enforce one of these
	/// policies during the harvest process.</p>
	/// 
	/// <p> This class does little more than provide a simple way to enforce the
	/// policy and provide reasonably descriptive text on request.</p>
	/// </summary>
	public sealed class BlameStackSnapshotPolicy
	{
		/// <summary>
		/// Only the display name is held; the three instances are compared by reference, since
		/// there are no other instances and no equality override.
		/// </summary>
		private string fName;
		
		/// <summary>
		/// The constructor is private so only the three static instances exist.
		/// </summary>
		private BlameStackSnapshotPolicy(string name)
		{
			fName = name;
		}
		
		
		public override string ToString()
		{
			return this.fName;
		}
		
		/// <summary>
		/// A Blame stack policy imposed on a gatherer that enforces a policy
		/// of no blame -- no blame is recorded at all for a harvested result.
		/// </summary>
		public static readonly BlameStackSnapshotPolicy kNoBlame = new BlameStackSnapshotPolicy("No Blame");
		
		/// <summary>
		/// A Blame stack policy imposed on a gatherer that enforces a policy
		/// of one level of blame -- records one level of blame returned
		/// by a gatherer.  No additional levels of blame are recorded.
		/// </summary>
		public static readonly BlameStackSnapshotPolicy kOneLevelBlame = new BlameStackSnapshotPolicy("One Level of Blame");
		
		/// <summary>
		/// A Blame stack policy imposed on a gatherer that enforces a policy
		/// of full blame -- records all levels of blame returned
		/// by a gatherer.
		/// </summary>
		public static readonly BlameStackSnapshotPolicy kFullBlame = new BlameStackSnapshotPolicy("Full Blame");
		

	} // BlameStackSnapshotPolicy
}
