namespace com.melsabex.isengard.container
{
	/// <summary>
	/// A Bean activation failed because it cannot satisfy outgoing requirements
	/// </summary>
	public class UnresolvedDependenciesException : BeanActivationException
	{
		/// <summary>
		/// Thrown when activation cannot meet the bean's outgoing requirements.
		/// </summary>
		private const long serialVersionUID = 8465181569888502520L;

		public UnresolvedDependenciesException()
		{
		}

		public UnresolvedDependenciesException(string errorMessage) : base(errorMessage)
		{
		}
		public UnresolvedDependenciesException(System.Exception t) : base(t)
		{
		}
	}
}
