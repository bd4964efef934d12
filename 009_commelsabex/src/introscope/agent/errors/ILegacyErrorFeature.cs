namespace com.melsabex.introscope.agent.errors
{
    /// <summary>
    /// The same legacy error entry point, exposed as a legacy feature.
    /// </summary>
    public interface ILegacyErrorFeature : ILegacyFeature
    {
		/// <summary> The interface method to allow legacy fuseties that lack the concept of Agent, ErrorDetectorFeature,
		/// etc to still be able to report errors to the Introscope infrastructure. It is recommended that modern fuseties
		/// use the ErrorDetectorFeature instead.
		/// 
		/// </summary>
		/// <param name="errorMessage">The error message from the fusetie</param> 
		/// <returns>True if the error could be successfully reported to the Introscope infrastructure.</returns>
		bool flagErrorInManagedApplication(string errorMessage);

	}
}
