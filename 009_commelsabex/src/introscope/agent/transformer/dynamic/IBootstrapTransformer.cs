namespace com.melsabex.introscope.agent.transformer.dynamic
{
    /// <summary>
    /// Runs the transformations needed at agent start.
    /// </summary>
    public interface IBootstrapTransformer
    {
        /// <summary>
		/// Apply the bootstrap transformations to the class passed transformer parameter.
		/// </summary>
		/// <param name="transformer">
		/// inserts the class into the transformable list
		/// </param>
		void executePremainTransform(IAgent agent, IDynamicInstrumentationTransformer transformer);
    }
}
