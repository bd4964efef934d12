using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
namespace com.melsabex.introscope.agent.db
{
	/// <summary>
	/// Provides a database connection and its feedback channel.
	/// </summary>
	public interface IConnectionManager
	{
		/// <summary>
		/// Returns the ADO.NET connection interface, so callers see no provider-specific type.
		/// </summary>
		System.Data.IDbConnection getConnection();
		
		IModuleFeedbackChannel getFeedback();
		
		bool isInitialized();
	}
}
