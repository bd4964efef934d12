using System;
using com.melsabex.dotnetglue.java.util;
using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
namespace com.melsabex.util
{
	/// <summary>Provides for the easy tracking of observers.  Use this object to add and remove observers who wish
	/// to track some other object.  Then the owner of this object can use "forEachObserverDo" to run a command
	/// for each tracked observer.  For example, a SignalDispatcher might use this object to track its listeners
	/// and use the ObserverTracker to call "signal" on each.
	/// </summary>
	public class ObserverTracker {
		private IModuleFeedbackChannel fFeedback;
		private SetGlue fObservers = null;
		
		/// <summary>
		/// By default observers are kept in a hash set, so adding the same observer twice tracks it
		/// once.
		/// </summary>
		public ObserverTracker(IModuleFeedbackChannel feedback):this(feedback, new HashSetGlue())
		{
		}
		
		public ObserverTracker(IModuleFeedbackChannel feedback, SetGlue observerSet) {
			fFeedback = feedback;
			fObservers = observerSet;
		}
		
		/// <param name="newObserver">a new observer to track
		/// </param>
		virtual public void  addObserver(System.Object newObserver) {
			lock (this) {
				fObservers.add(newObserver);
			}
		}
		
		/// <param name="newObserver">the observer to remove
		/// </param>
		virtual public void  removeObserver(System.Object newObserver) {
			lock (this) {
				fObservers.remove(newObserver);
			}
		}
		
		/// <param name="action">an action to perform on every tracked observer.  This method copies the current set of
		/// observers and then performs the action on each copied observer.
		/// </param>
		/// <param name="parameter">a parameter to pass to each observer through the action.perform method
		/// </param>
		virtual public void  forEachObserverDo(ObserverAction action, System.Object parameter) {
			// The whole pass runs under the lock, so observers cannot be added or removed
			// mid-iteration, but an action that blocks holds up every other caller.
			lock (this) {
				// Iterating a snapshot array keeps the loop safe if an action changes the set.
				System.Object[] observers = ((CollectionGlue) fObservers).toArray();
				for (int i = 0; i < observers.Length; i++) {
					try {
						action.doAction(observers[i], parameter);
					}
					catch (System.Exception t) {
						IModuleFeedbackChannel feedback = getModuleFeedback();
						if (feedback.isVerboseEnabled()) {
							feedback.error("ObserverAction.doAction threw: " + action.ToString() + " " + observers[i].ToString());
						}
						// The exception goes to verbose output in all cases, while the summary
						// error line is written only when verbose is enabled.
						feedback.verbose(t);
					}
				}
			}
		}

		private IModuleFeedbackChannel getModuleFeedback() {
			return fFeedback;
		}
	}
}
