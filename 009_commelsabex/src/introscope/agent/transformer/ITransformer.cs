namespace com.melsabex.introscope.agent.transformer
{
	/// <summary>
	/// Marks a transformer that the agent installs (class, method or dynamic instrumentation);
	/// extension loaders receive it under this type.
	/// </summary>
	public interface ITransformer
	{
	}
}
