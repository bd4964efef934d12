namespace com.melsabex.diagnos.cmp.directives
{
	/// <summary>
	/// Callback that receives plain text lines and directive lines through separate methods.
	/// </summary>
	public interface IDirectiveHandler
	{
	  void IDirectiveHandler_handleTextLine(string line);
	  void IDirectiveHandler_handleDirective(string line);
	}
}
