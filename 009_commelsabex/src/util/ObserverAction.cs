using System;
namespace com.melsabex.util
{
	/// <summary>An observer action performed on an observer
	/// 
	/// </summary>
	public abstract class ObserverAction {
		/// <param name="observer">the observer that the action is to be performed on
		/// </param>
		/// <param name="parameter">an optional parameter object passed to each observer when this action is perfomed
		/// </param>
		abstract public void  doAction(System.Object observer, System.Object parameter);
	}
}
