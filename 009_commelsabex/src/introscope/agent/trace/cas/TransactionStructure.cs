/*
 * Keeps a tree of transaction elements under one root and moves a cursor, held by the caller,
 * through it as traced calls start and end; each submit method returns the cursor the caller
 * passes back on its next call. The start overloads descend from the root and fire listener
 * triggers. The next-start, next-end and next-cursor overloads descend from whatever element the
 * caller supplies. End steps finish by asking the reached element for its next cursor, and
 * optional metric updaters and instance providers act at each step. Every submit overload except
 * the six-argument submitEndTransaction catches exceptions and passes them to abortTransaction.
 * The rest is no-op blame-stack members, overridable hooks and a dump of every root-to-leaf path.
 */
namespace com.melsabex.introscope.agent.trace.cas
{
	using System;
	using IAgent = com.melsabex.introscope.agent.IAgent;
	using VirtualStack = com.melsabex.introscope.agent.blame.VirtualStack;
	using ITransactionEventListener = com.melsabex.introscope.agent.transactiontrace.ITransactionEventListener;
	using ABlameComponent = com.melsabex.introscope.agent.trace.hc2.ABlameComponent;
	using BlameStackSnapshot = com.melsabex.introscope.stat.blame.BlameStackSnapshot;
	using HashMapGlue = com.melsabex.dotnetglue.java.util.HashMapGlue;
	using ListGlue = com.melsabex.dotnetglue.java.util.ListGlue;
	using IteratorGlue = com.melsabex.dotnetglue.java.util.IteratorGlue;
	using SetGlue = com.melsabex.dotnetglue.java.util.SetGlue;
	using StackGlue = com.melsabex.dotnetglue.java.util.StackGlue;
	using ArrayListGlue = com.melsabex.dotnetglue.java.util.ArrayListGlue;
	using CopyOnWriteArrayList = com.melsabex.dotnetglue.java.util.CopyOnWriteArrayList;
	using HashSetGlue = com.melsabex.dotnetglue.java.util.HashSetGlue;
	using StreamWriter = System.IO.StreamWriter;

	public class TransactionStructure : ITransactionStructure, com.melsabex.introscope.agent.blame.IBlameStack
	{
		/// <summary>
		/// Static, so listeners registered through any instance are called for the transactions of
		/// every instance. Each trigger method reads size() once and then indexes up to that count.
		/// </summary>
		private static readonly CopyOnWriteArrayList sTransactionEventListeners = new CopyOnWriteArrayList();

		/// <summary>
		/// Every start-transaction walk begins here. It is set once by the constructor and handed
		/// out by getRoot.
		/// </summary>
		internal ITransactionElement root = null;

		public TransactionStructure(ITransactionElementProvider provider)
		{
			// The root element is fetched from the provider under the key "Root" with a null
			// second argument.
			root = provider.getElement("Root", null);
		}

		/// <summary>
		/// fires the start transaction trigger
		/// </summary>
		/// <param name="data"> the data recorded during the start </param>
		/// <since> 8.0 </since>
		public virtual void startTransactionTrigger(IStackElement data)
		{
			// The mark is set before any listener runs, so every listener already sees data
			// flagged as a transaction start.
			data.markStartTransaction();
			// Listeners are called in list order. getAgent() returns null in this class, so
			// listeners get a null agent unless a subclass overrides it. An exception from a
			// listener is not caught in any trigger method.
			for (int i = 0, n = sTransactionEventListeners.size(); i < n; i++)
			{
				ITransactionEventListener listener = (ITransactionEventListener) sTransactionEventListeners.get_Renamed(i);
				listener.transactionStartedCallback(getAgent(), data);
			}
		}

		/// <summary>
		/// fires the add component trigger
		/// </summary>
		/// <param name="data"> the data recorded during the component add </param>
		/// <since> 8.0 </since>
		public virtual void addComponentTrigger(IStackElement data)
		{
			// Fired right after the start trigger by each submitStartTransaction overload.
			// Next-start steps do not fire it.
			for (int i = 0, n = sTransactionEventListeners.size(); i < n; i++)
			{
				ITransactionEventListener listener = (ITransactionEventListener) sTransactionEventListeners.get_Renamed(i);
				listener.transactionComponentAddCallback(getAgent(), data);
			}
		}

		/// <summary>
		/// fires the pre end transaction trigger
		/// </summary>
		/// <param name="data"> the data recorded during the end </param>
		/// <since> 8.0 </since>
		public virtual void preEndTransactionTrigger(IStackElement data)
		{
			// Fired before termination. The post trigger is called from finally blocks, so it
			// still follows this one when termination itself fails.
			for (int i = 0, n = sTransactionEventListeners.size(); i < n; i++)
			{
				ITransactionEventListener listener = (ITransactionEventListener) sTransactionEventListeners.get_Renamed(i);
				listener.preTransactionEndCallback(getAgent(), data);
			}
		}

		/// <summary>
		/// fires the post end transaction trigger
		/// </summary>
		/// <param name="data"> the data recorded during the end </param>
		/// <since> 8.0 </since>
		public virtual void postEndTransactionTrigger(IStackElement data)
		{
			// Runs after refreshTransactionCollectionStatus in every caller.
			for (int i = 0, n = sTransactionEventListeners.size(); i < n; i++)
			{
				ITransactionEventListener listener = (ITransactionEventListener) sTransactionEventListeners.get_Renamed(i);
				listener.postTransactionEndCallback(getAgent(), data);
			}
		}

		/// <summary>
		/// creates an instance (if needed) in case of a start tranasction
		/// 
		/// WARNING: This method might create an instance but not set it in data at all. If you have a more specific way of
		///          postprocessing doStartTrace please override this method.
		/// </summary>
		/// <param name="instanceProvider"> the provided instance creator </param>
		/// <param name="data"> the data recorded during instrumentation </param>
		/// <param name="element"> the current transaction instance </param>
		/// <param name="tracerIndex"> the tracer index </param>
		/// <param name="onStartTransaction"> is it being called on the root component? </param>
		/// <returns> true if some transaction instance is being created </returns>
		/// <since> 8.0 </since>
		protected internal virtual bool conditionalStartTransactionInstanceCreate(ITransactionInstanceProvider instanceProvider, IStackElement data, ITransactionElement element, int tracerIndex, bool onStartTransaction, bool doTrySampling)
		{
			// The base class creates nothing and returns false. Every caller ignores the result,
			// so an override changes behaviour only through its effects on data or element.
			return false;
		}

		/// <summary>
		/// creates an instance (if needed) in case of a end tranasction
		/// 
		/// WARNING: This method might create an instance but not set it in data at all. If you have a more specific way of
		///          postprocessing doEndTrace please override this method.
		/// </summary>
		/// <param name="instanceProvider"> the provided instance creator </param>
		/// <param name="data"> the data recorded during instrumentation </param>
		/// <param name="element"> the current transaction instance </param>
		/// <param name="tracerIndex"> the tracer index </param>
		/// <since> 8.0 </since>
		protected internal virtual void conditionalEndTransactionInstanceCreate(ITransactionInstanceProvider instanceProvider, IStackElement data, ITransactionElement element, int tracerIndex)
		{
		}

		/// <summary>
		/// refresh the agent status after a transaction is completed. That is: becomes enabled after a transaction was disabled and
		/// therefore not recorded (ex. sampled off).
		/// </summary>
		/// <param name="data"> the data recorded during instrumentation </param>
		/// <since> 8.0 </since>
		protected internal virtual void refreshTransactionCollectionStatus(IStackElement data)
		{
		}

		/// <summary>
		/// Navigates from the root like submitStartTransaction, but fires no triggers, does not
		/// record the element in data and does not touch it.
		/// </summary>
		public virtual ITransactionElement submitStartTransactionNoBlameTracer(object transactionKey, int tracerIndex, IStackElement data, ITransactionElementProvider provider)
		{
			try
			{
				ITransactionElement newCursor = root.goToChildStartTransaction(transactionKey, tracerIndex, data, provider);
				return newCursor;
			}
			catch (System.Threading.ThreadAbortException th)
			{
				// A thread abort is recorded with no exception and then rethrown so that it still
				// unwinds the thread. Any other exception is passed to abortTransaction and
				// swallowed, which leaves null as the result.
				abortTransaction(data);
				throw th;
			}
			catch (Exception th)
			{
				abortTransaction(th, data);
			}
			return null;
		}

		/// <seealso cref= com.melsabex.introscope.agent.trace.ITransactionStructure#submitStartTransaction(Object, int, com.melsabex.introscope.agent.trace.cas.IStackElement, com.melsabex.introscope.agent.trace.cas.ITransactionElementProvider) </seealso>
		public virtual ITransactionElement submitStartTransaction(object transactionKey, int tracerIndex, IStackElement data, ITransactionElementProvider provider)
		{
			// The triggers run outside the try. A listener that throws therefore reaches the
			// caller without abortTransaction being called, and the triggers have already fired if
			// the navigation below then fails.
			startTransactionTrigger(data);
			addComponentTrigger(data);
			try
			{
				ITransactionElement newCursor = root.goToChildStartTransaction(transactionKey, tracerIndex, data, provider);
				// The element is stored in data before touch is called. The caller receives
				// whatever touch returns.
				data.setStartTransactionElement(newCursor);
				// If navigation returned null, this call throws. The exception is caught below,
				// aborted and turned into a null result.
				return newCursor.touch(data.getWallClockStartTime());
			}
			catch (System.Threading.ThreadAbortException th)
			{
				abortTransaction(data);
				throw th;
			}
			catch (Exception th)
			{
				abortTransaction(th, data);
			}
			return null;
		}

		/// <seealso cref= com.melsabex.introscope.agent.trace.ITransactionStructure#submitStartTransaction(Object, int, com.melsabex.introscope.agent.trace.cas.IStackElement, com.melsabex.introscope.agent.trace.cas.ITransactionElementProvider) </seealso>
		public virtual ITransactionElement submitStartTransaction(object transactionKey, int tracerIndex, IStackElement data, ITransactionElementProvider provider, ITransactionInstanceProvider instanceProvider)
		{
			startTransactionTrigger(data);
			addComponentTrigger(data);
			try
			{
				ITransactionElement newCursor = root.goToChildStartTransaction(transactionKey, tracerIndex, data, provider);
				// The inner try handles instance-creation failures itself, so the outer catches
				// only see navigation failures. After such a failure the start element is never
				// stored in data.
				try
				{
					// Both flags are true, as in every overload that starts from the root. The
					// next-start overloads pass false for both.
					conditionalStartTransactionInstanceCreate(instanceProvider, data, newCursor, tracerIndex, true, true);
					data.setStartTransactionElement(newCursor);
					return newCursor.touch(data.getWallClockStartTime());
				}
				catch (System.Threading.ThreadAbortException th)
				{
					abortTransaction(data);
					throw th;
				}
				catch (Exception th)
				{
					abortTransaction(th, data);
				}
			}
			catch (System.Threading.ThreadAbortException th)
			{
				abortTransaction(data);
				throw th;
			}
			catch (Exception th)
			{
				abortTransaction(th, data);
			}
			return null;
		}

		/// <seealso cref= com.melsabex.introscope.agent.trace.ITransactionStructure#submitStartTransaction(Object, int, com.melsabex.introscope.agent.trace.cas.IStackElement, com.melsabex.introscope.agent.trace.cas.ITransactionElementProvider) </seealso>
		public virtual ITransactionElement submitStartTransaction(object transactionKey, int tracerIndex, IStackElement data, ITransactionElementProvider provider, IMetricUpdater metricUpdater)
		{
			startTransactionTrigger(data);
			addComponentTrigger(data);
			try
			{
				ITransactionElement newCursor = root.goToChildStartTransaction(transactionKey, tracerIndex, data, provider);
				// A null cursor skips the metric updater and falls through to return null without
				// calling abortTransaction, unlike the overloads that have no such check.
				if (newCursor != null)
				{
					try
					{
						// Metrics are updated before the element is stored in data. If
						// doOnStartTrace throws, data never receives the start element.
						metricUpdater.doOnStartTrace(tracerIndex, data, newCursor);
						data.setStartTransactionElement(newCursor);
						return newCursor.touch(data.getWallClockStartTime());
					}
					catch (System.Threading.ThreadAbortException th)
					{
						abortTransaction(data);
						throw th;
					}
					catch (Exception th)
					{
						abortTransaction(th, data);
					}
				}
			}
			catch (System.Threading.ThreadAbortException th)
			{
				abortTransaction(data);
				throw th;
			}
			catch (Exception th)
			{
				abortTransaction(th, data);
			}
			return null;
		}

		/// <seealso cref= com.melsabex.introscope.agent.trace.ITransactionStructure#submitStartTransaction(Object, int, com.melsabex.introscope.agent.trace.cas.IStackElement, com.melsabex.introscope.agent.trace.cas.ITransactionElementProvider, com.melsabex.introscope.agent.trace.cas.ITransactionInstanceProvider, com.melsabex.introscope.agent.trace.cas.IMetricUpdater) </seealso>
		public virtual ITransactionElement submitStartTransaction(object transactionKey, int tracerIndex, IStackElement data, ITransactionElementProvider provider, ITransactionInstanceProvider instanceProvider, IMetricUpdater metricUpdater)
		{
			startTransactionTrigger(data);
			addComponentTrigger(data);
			try
			{
				// Order in this overload: triggers, navigation, start metrics, instance creation,
				// storing the element in data, then touch.
				ITransactionElement newCursor = root.goToChildStartTransaction(transactionKey, tracerIndex, data, provider);
				try
				{
					if (newCursor != null)
					{
						metricUpdater.doOnStartTrace(tracerIndex, data, newCursor);
						// note that if user instance generation throws an error or if it
						// is not set in the data, it does not influence the
						// actuall statistics, only the audit trace might be missing the
						// user instance
						try
						{
						// Runs only after metrics are recorded. If it throws, the recorded
						// statistics remain, but the method aborts and returns null instead of the
						// cursor.
						conditionalStartTransactionInstanceCreate(instanceProvider, data, newCursor, tracerIndex, true, true);
						data.setStartTransactionElement(newCursor);
						return newCursor.touch(data.getWallClockStartTime());
						}
						catch (System.Threading.ThreadAbortException th)
						{
							abortTransaction(data);
							throw th;
						}
						catch (Exception th)
						{
							abortTransaction(th, data);
						}
					}
				}
				catch (System.Threading.ThreadAbortException th)
				{
					abortTransaction(data);
					throw th;
				}
				catch (Exception th)
				{
					abortTransaction(th, data);
				}
			}
			catch (System.Threading.ThreadAbortException th)
			{
				abortTransaction(data);
				throw th;
			}
			catch (Exception th)
			{
				abortTransaction(th, data);
			}
			return null;
		}

		/// <seealso cref= com.melsabex.introscope.agent.trace.ITransactionStructure#submitEndTransaction(com.melsabex.introscope.agent.trace.cas.ITransactionElement, int, com.melsabex.introscope.agent.trace.cas.IStackElement) </seealso>
		public virtual ITransactionElement submitEndTransaction(ITransactionElement cursor, int tracerIndex, IStackElement data)
		{
			try
			{
				// End steps use the fixed end key and end provider from AbstractTransactionElement
				// instead of a key from the caller. No end triggers fire in this overload.
				ITransactionElement endCursor = cursor.goToChildEndTransaction(AbstractTransactionElement.END_TRANSACTION_ELEMENT_STRING, tracerIndex, data, AbstractTransactionElement.kEndTransactionElementProvider);
				endCursor.touch(data.getWallClockFinishTime());

				// The caller gets the element that the end element names as next, not the end
				// element itself.
				return moveToCursorOnEndTransaction(endCursor);
			}
			catch (System.Threading.ThreadAbortException th)
			{
				abortTransaction(data);
				throw th;
			}
			catch (Exception th)
			{
				abortTransaction(th, data);
			}
			return null;
		}

		/// <summary>
		/// This variant takes InvocationData and a blame component as key. It walks to the end
		/// child, records end metrics, and, when terminateTransaction is set, wraps termination in
		/// the pre and post end triggers.
		/// </summary>
		public virtual ITransactionElement submitNextEndTransaction(ABlameComponent keyToNextStep, ITransactionElement currentStep, int tracerIndex, InvocationData data, ITransactionElementProvider elementProvider, IMetricUpdater updater, bool terminateTransaction)
		{
			try
			{
				ITransactionElement endCursor = currentStep.goToChildEndTransaction(keyToNextStep, tracerIndex, data, elementProvider);
				try
				{
					if (endCursor != null)
					{
						// Runs only for a non-null cursor. A null cursor returns null without
						// aborting.
						updater.doOnEndTrace(tracerIndex, data, endCursor);
						if (terminateTransaction)
						{
							// The pre trigger sits outside the termination try. If a listener
							// fails here, the outer level catches it, and refresh, the post
							// trigger, touch and the next-cursor result are all skipped.
							preEndTransactionTrigger(data);
							try
							{
								try
								{
									endCursor.terminateTransaction(AbstractTransactionElement.END_TRANSACTION_ELEMENT_STRING);
								}
								catch (System.Threading.ThreadAbortException th)
								{
									// A rethrown thread abort is caught again by each enclosing
									// level, so abortTransaction runs once per level, three times
									// here, before the abort leaves the method.
									abortTransaction(data);
									throw th;
								}
								catch (Exception th)
								{
									// An ordinary exception from termination is swallowed after
									// the abort. The method then goes on to touch the cursor and
									// return its next element rather than null.
									abortTransaction(th, data);
								}
							}
							finally
							{
								// Being in finally, refresh and the post trigger follow the pre
								// trigger even when a thread abort is rethrown from termination.
								refreshTransactionCollectionStatus(data);
								postEndTransactionTrigger(data);
							}
						}
						endCursor.touch(data.getWallClockFinishTime());

						return moveToCursorOnEndTransaction(endCursor);
					}
				}
				catch (System.Threading.ThreadAbortException th)
				{
					abortTransaction(data);
					throw th;
				}
				catch (Exception th)
				{
					abortTransaction(th, data);
				}
			}
			catch (System.Threading.ThreadAbortException th)
			{
				abortTransaction(data);
				throw th;
			}
			catch (Exception th)
			{
				abortTransaction(th, data);
			}
			return null;

		}

		public virtual ITransactionElement submitNextEndTransaction(object keyToNextStep, ITransactionElement currentStep, int tracerIndex, IStackElement data, ITransactionElementProvider elementProvider, ITransactionInstanceProvider instanceProvider, bool terminateTransaction)
		{
			try
			{
				// Unlike the InvocationData variant, this overload has no metric updater and lets
				// the instance provider take part in termination.
				ITransactionElement endCursor = currentStep.goToChildEndTransaction(keyToNextStep, tracerIndex, data, elementProvider);
				try
				{
					// Called before the null check, so an override can receive a null endCursor.
					conditionalEndTransactionInstanceCreate(instanceProvider, data, endCursor, tracerIndex);
					if (endCursor != null)
					{
						if (terminateTransaction)
						{
							preEndTransactionTrigger(data);
							try
							{
								try
								{
									// The provider is told about the end element before it
									// terminates, and only when terminateTransaction is set.
									instanceProvider.suggestEndTrace(tracerIndex, data, endCursor);
									endCursor.terminateTransaction(AbstractTransactionElement.END_TRANSACTION_ELEMENT_STRING);
								}
								catch (System.Threading.ThreadAbortException th)
								{
									abortTransaction(data);
									throw th;
								}
								catch (Exception th)
								{
									abortTransaction(th, data);
								}
							}
							finally
							{
								refreshTransactionCollectionStatus(data);
								postEndTransactionTrigger(data);
							}
						}
						endCursor.touch(data.getWallClockFinishTime());

						return moveToCursorOnEndTransaction(endCursor);
					}
				}
				catch (System.Threading.ThreadAbortException th)
				{
					abortTransaction(data);
					throw th;
				}
				catch (Exception th)
				{
					abortTransaction(th, data);
				}
			}
			catch (System.Threading.ThreadAbortException th)
			{
				abortTransaction(data);
				throw th;
			}
			catch (Exception th)
			{
				abortTransaction(th, data);
			}
			return null;
		}

		/// <seealso cref= com.melsabex.introscope.agent.trace.ITransactionStructure#submitEndTransaction(com.melsabex.introscope.agent.trace.cas.ITransactionElement, int, com.melsabex.introscope.agent.trace.cas.IStackElement) </seealso>
		public virtual ITransactionElement submitEndTransaction(ITransactionElement cursor, int tracerIndex, IStackElement data, ITransactionElementProvider elementProvider, ITransactionInstanceProvider instanceProvider, IMetricUpdater metricUpdater)
		{
			// This overload has no try/catch, so an exception from any step reaches the caller. If
			// suggestEndTrace or navigation throws, refresh and the post trigger are skipped even
			// though the pre trigger has fired.
			preEndTransactionTrigger(data);
			// Unlike the next-end overloads, the provider here sees the cursor passed in, before
			// the descent to the end element.
			instanceProvider.suggestEndTrace(tracerIndex, data, cursor);

			ITransactionElement endCursor = cursor.goToChildEndTransaction(AbstractTransactionElement.END_TRANSACTION_ELEMENT_STRING, tracerIndex, data, AbstractTransactionElement.kEndTransactionElementProvider);
			refreshTransactionCollectionStatus(data);
			postEndTransactionTrigger(data);
			endCursor.touch(data.getWallClockFinishTime());

			return moveToCursorOnEndTransaction(endCursor);
		}

		/// <seealso cref= com.melsabex.introscope.agent.trace.ITransactionStructure#submitNextStartTransaction(Object, com.melsabex.introscope.agent.trace.cas.ITransactionElement, int, com.melsabex.introscope.agent.trace.cas.IStackElement, com.melsabex.introscope.agent.trace.cas.ITransactionElementProvider) </seealso>
		public virtual ITransactionElement submitNextStartTransaction(object keyToNextStep, ITransactionElement currentStep, int tracerIndex, IStackElement data, ITransactionElementProvider elementProvider)
		{
			try
			{
				// Next-start steps descend from the caller's element. They fire no triggers and
				// leave the start element stored in data unchanged.
				ITransactionElement newCursor = currentStep.goToChildStartTransaction(keyToNextStep, tracerIndex, data, elementProvider);
				return newCursor.touch(data.getWallClockStartTime());
			}
			catch (System.Threading.ThreadAbortException th)
			{
				abortTransaction(data);
				throw th;
			}
			catch (Exception th)
			{
				abortTransaction(th, data);
			}
			return null;
		}

		/// <seealso cref= com.melsabex.introscope.agent.trace.ITransactionStructure#submitNextStartTransaction(Object, com.melsabex.introscope.agent.trace.cas.ITransactionElement, int, com.melsabex.introscope.agent.trace.cas.IStackElement, com.melsabex.introscope.agent.trace.cas.ITransactionElementProvider) </seealso>
		public virtual ITransactionElement submitNextStartTransaction(object keyToNextStep, ITransactionElement currentStep, int tracerIndex, IStackElement data, ITransactionElementProvider elementProvider, IMetricUpdater metricUpdater)
		{
			try
			{
				// A null child returns null without aborting. Otherwise start metrics are recorded
				// before the element is touched.
				ITransactionElement newCursor = currentStep.goToChildStartTransaction(keyToNextStep, tracerIndex, data, elementProvider);
				if (newCursor != null)
				{
					try
					{
						metricUpdater.doOnStartTrace(tracerIndex, data, newCursor);
						return newCursor.touch(data.getWallClockStartTime());
					}
					catch (System.Threading.ThreadAbortException th)
					{
						abortTransaction(data);
						throw th;
					}
					catch (Exception th)
					{
						abortTransaction(th, data);
					}
				}
			}
			catch (System.Threading.ThreadAbortException th)
			{
				abortTransaction(data);
				throw th;
			}
			catch (Exception th)
			{
				abortTransaction(th, data);
			}
			return null;
		}

		/// <seealso cref= com.melsabex.introscope.agent.trace.ITransactionStructure#submitNextStartTransaction(Object, com.melsabex.introscope.agent.trace.cas.ITransactionElement, int, com.melsabex.introscope.agent.trace.cas.IStackElement, com.melsabex.introscope.agent.trace.cas.ITransactionElementProvider) </seealso>
		public virtual ITransactionElement submitNextStartTransaction(object keyToNextStep, ITransactionElement currentStep, int tracerIndex, IStackElement data, ITransactionElementProvider elementProvider, ITransactionInstanceProvider instanceProvider)
		{
			try
			{
				ITransactionElement newCursor = currentStep.goToChildStartTransaction(keyToNextStep, tracerIndex, data, elementProvider);
				try
				{
					// Passing false for both flags marks a step that does not start from the root.
					// The result is ignored.
					conditionalStartTransactionInstanceCreate(instanceProvider, data, newCursor, tracerIndex, false, false);
					return newCursor.touch(data.getWallClockStartTime());
				}
				catch (System.Threading.ThreadAbortException th)
				{
					abortTransaction(data);
					throw th;
				}
				catch (Exception th)
				{
					abortTransaction(th, data);
				}
			}
			catch (System.Threading.ThreadAbortException th)
			{
				abortTransaction(data);
				throw th;
			}
			catch (Exception th)
			{
				abortTransaction(th, data);
			}
			return null;
		}

		/// <seealso cref= com.melsabex.introscope.agent.trace.ITransactionStructure#submitNextStartTransaction(Object, com.melsabex.introscope.agent.trace.cas.ITransactionElement, int, com.melsabex.introscope.agent.trace.cas.IStackElement, com.melsabex.introscope.agent.trace.cas.ITransactionElementProvider) </seealso>
		public virtual ITransactionElement submitNextStartTransaction(object keyToNextStep, ITransactionElement currentStep, int tracerIndex, IStackElement data, ITransactionElementProvider elementProvider, ITransactionInstanceProvider instanceProvider, IMetricUpdater metricUpdater)
		{
			try
			{
				// Order: navigation, start metrics, instance creation, touch. A failure in a later
				// step still leaves the effects of the earlier steps in place.
				ITransactionElement newCursor = currentStep.goToChildStartTransaction(keyToNextStep, tracerIndex, data, elementProvider);
				if (newCursor != null)
				{
					try
					{
						metricUpdater.doOnStartTrace(tracerIndex, data, newCursor);
						try
						{
							conditionalStartTransactionInstanceCreate(instanceProvider, data, newCursor, tracerIndex, false, false);
							return newCursor.touch(data.getWallClockStartTime());
						}
						catch (System.Threading.ThreadAbortException th)
						{
							abortTransaction(data);
							throw th;
						}
						catch (Exception th)
						{
							abortTransaction(th, data);
						}
					}
					catch (System.Threading.ThreadAbortException th)
					{
						abortTransaction(data);
						throw th;
					}
					catch (Exception th)
					{
						abortTransaction(th, data);
					}
				}
			}
			catch (System.Threading.ThreadAbortException th)
			{
				abortTransaction(data);
				throw th;
			}
			catch (Exception th)
			{
				abortTransaction(th, data);
			}
			return null;
		}

		/// <seealso cref= com.melsabex.introscope.agent.trace.ITransactionStructure#getTransactionsCount() </seealso>
		public virtual int getTransactionsCount()
		{
			// Returns whatever the root's countChildren reports. What is counted is decided by the
			// element implementation.
			return root.countChildren();
		}

		/// <seealso cref= com.melsabex.introscope.agent.trace.ITransactionStructure#submitNextEndTransaction(Object, com.melsabex.introscope.agent.trace.cas.ITransactionElement,
		/// int, com.melsabex.introscope.agent.trace.cas.IStackElement,
		/// com.melsabex.introscope.agent.trace.cas.ITransactionElementProvider) </seealso>
		public virtual ITransactionElement submitNextEndTransaction(object keyToNextStep, ITransactionElement currentStep, int tracerIndex, IStackElement data, ITransactionElementProvider elementProvider)
		{
			try
			{
				// Unlike submitEndTransaction, the key and the provider both come from the caller.
				ITransactionElement endCursor = currentStep.goToChildEndTransaction(keyToNextStep, tracerIndex, data, elementProvider);
				endCursor.touch(data.getWallClockFinishTime());

				return moveToCursorOnEndTransaction(endCursor);
			}
			catch (System.Threading.ThreadAbortException th)
			{
				abortTransaction(data);
				throw th;
			}
			catch (Exception th)
			{
				abortTransaction(th, data);
			}
			return null;
		}

		/// <seealso cref= com.melsabex.introscope.agent.trace.ITransactionStructure#submitNextEndTransaction(Object, com.melsabex.introscope.agent.trace.cas.ITransactionElement,
		/// int, com.melsabex.introscope.agent.trace.cas.IStackElement,
		/// com.melsabex.introscope.agent.trace.cas.ITransactionElementProvider) </seealso>
		public virtual ITransactionElement submitNextEndTransaction(object keyToNextStep, ITransactionElement currentStep, int tracerIndex, IStackElement data, ITransactionElementProvider elementProvider, ITransactionInstanceProvider instanceProvider)
		{
			try
			{
				ITransactionElement endCursor = currentStep.goToChildEndTransaction(keyToNextStep, tracerIndex, data, elementProvider);
				try
				{
					// There is no null check here. A null endCursor makes the following touch
					// throw, so the method aborts and returns null.
					conditionalEndTransactionInstanceCreate(instanceProvider, data, endCursor, tracerIndex);
					endCursor.touch(data.getWallClockFinishTime());
					return moveToCursorOnEndTransaction(endCursor);
				}
				catch (System.Threading.ThreadAbortException th)
				{
					abortTransaction(data);
					throw th;
				}
				catch (Exception th)
				{
					abortTransaction(th, data);
				}
			}
			catch (System.Threading.ThreadAbortException th)
			{
				abortTransaction(data);
				throw th;
			}
			catch (Exception th)
			{
				abortTransaction(th, data);
			}
			return null;
		}

		/// <seealso cref= com.melsabex.introscope.agent.trace.ITransactionStructure#submitNextEndTransaction(Object, com.melsabex.introscope.agent.trace.cas.ITransactionElement,
		/// int, com.melsabex.introscope.agent.trace.cas.IStackElement,
		/// com.melsabex.introscope.agent.trace.cas.ITransactionElementProvider) </seealso>
		public virtual ITransactionElement submitNextEndTransaction(object keyToNextStep, ITransactionElement currentStep, int tracerIndex, IStackElement data, ITransactionElementProvider elementProvider, IMetricUpdater metricUpdater)
		{
			try
			{
				// A null end child returns null without aborting or updating metrics.
				ITransactionElement endCursor = currentStep.goToChildEndTransaction(keyToNextStep, tracerIndex, data, elementProvider);
				if (endCursor != null)
				{
					try
					{
						metricUpdater.doOnEndTrace(tracerIndex, data, endCursor);
						endCursor.touch(data.getWallClockFinishTime());
						return moveToCursorOnEndTransaction(endCursor);
					}
					catch (System.Threading.ThreadAbortException th)
					{
						abortTransaction(data);
						throw th;
					}
					catch (Exception th)
					{
						abortTransaction(th, data);
					}
				}
			}
			catch (System.Threading.ThreadAbortException th)
			{
				abortTransaction(data);
				throw th;
			}
			catch (Exception th)
			{
				abortTransaction(th, data);
			}
			return null;
		}

		/// <seealso cref= com.melsabex.introscope.agent.trace.ITransactionStructure#submitNextEndTransaction(Object, com.melsabex.introscope.agent.trace.cas.ITransactionElement,
		/// int, com.melsabex.introscope.agent.trace.cas.IStackElement,
		/// com.melsabex.introscope.agent.trace.cas.ITransactionElementProvider) </seealso>
		public virtual ITransactionElement submitNextEndTransaction(object keyToNextStep, ITransactionElement currentStep, int tracerIndex, IStackElement data, ITransactionElementProvider elementProvider, ITransactionInstanceProvider instanceProvider, IMetricUpdater metricUpdater, bool terminateTransaction)
		{
			try
			{
				ITransactionElement endCursor = currentStep.goToChildEndTransaction(keyToNextStep, tracerIndex, data, elementProvider);
				if (endCursor != null)
				{
					try
					{
						// Order when terminating: end metrics, instance creation, pre trigger,
						// suggestEndTrace, termination, refresh and post trigger, then touch and
						// the move to the next cursor.
						metricUpdater.doOnEndTrace(tracerIndex, data, endCursor);
						try
						{
							conditionalEndTransactionInstanceCreate(instanceProvider, data, endCursor, tracerIndex);
							if (terminateTransaction)
							{
								preEndTransactionTrigger(data);
								try
								{
									try
									{
										instanceProvider.suggestEndTrace(tracerIndex, data, endCursor);
										endCursor.terminateTransaction(AbstractTransactionElement.END_TRANSACTION_ELEMENT_STRING);
									}
									catch (System.Threading.ThreadAbortException th)
									{
										// Equivalent to abortTransaction(data), which also passes
										// a null exception.
										abortTransaction(null, data);
										throw th;
									}
									catch (Exception th)
									{
										abortTransaction(th, data);
									}
								}
								finally
								{
									refreshTransactionCollectionStatus(data);
									postEndTransactionTrigger(data);
								}
							}
							endCursor.touch(data.getWallClockFinishTime());
							return moveToCursorOnEndTransaction(endCursor);
						}
						catch (System.Threading.ThreadAbortException th)
						{
							abortTransaction(data);
							throw th;
						}
						catch (Exception th)
						{
							abortTransaction(th, data);
						}
					}
					catch (System.Threading.ThreadAbortException th)
					{
						abortTransaction(data);
						throw th;
					}
					catch (Exception th)
					{
						abortTransaction(th, data);
					}
				}
			}
			catch (System.Threading.ThreadAbortException th)
			{
				abortTransaction(data);
				throw th;
			}
			catch (Exception th)
			{
				abortTransaction(th, data);
			}
			return null;
		}

		/// <summary>
		/// Uses plain goToChild, which is neither a start nor an end step, and touches the reached
		/// element with the start time of currentData.
		/// </summary>
		public virtual ITransactionElement submitNextCursor(object keyToNextStep, ITransactionElement currentStep, IStackElement currentData, ITransactionElementProvider elementProvider)
		{
			try
			{
				ITransactionElement newCursor = currentStep.goToChild(keyToNextStep, currentData, elementProvider);
				return newCursor.touch(currentData.getWallClockStartTime());
			}
			catch (System.Threading.ThreadAbortException th)
			{
				abortTransaction(currentData);
				throw th;
			}
			catch (Exception th)
			{
				abortTransaction(th, currentData);
			}
			return null;
		}

		/// <seealso cref= com.melsabex.introscope.agent.trace.ITransactionStructure#getRoot() </seealso>
		public virtual ITransactionElement getRoot()
		{
			return root;
		}

		public virtual void registerTxnEventListener(ITransactionEventListener listener)
		{
			// No duplicate check is made here. The listener joins the static list and is called by
			// every instance's triggers from then on.
			sTransactionEventListeners.add(listener);
		}

		private ITransactionElement moveToCursorOnEndTransaction(ITransactionElement endCursor)
		{
			// The end element decides where the caller continues after the step.
			ITransactionElement nextCursor = endCursor.getNextOnEndTransaction();
			return nextCursor;
		}

		/// <summary>
		/// The IBlameStack members below do nothing and return null or false, so this structure
		/// keeps no blame-stack state of its own.
		/// </summary>
		public virtual void IBlameStack_addComponent(string component)
		{
		}

		public virtual void IBlameStack_addComponent(string component, string paramName, string paramValue)
		{
		}

		public virtual void IBlameStack_addComponent(string component, com.melsabex.introscope.agent.blame.IComponentParameterCallback callback)
		{
		}

		public virtual void IBlameStack_addExtraParameter(string paramName, string paramValue)
		{
		}

		public virtual BlameStackSnapshot IBlameStack_getSnapshot(string component)
		{
			return null;
		}

		public virtual bool IBlameStack_isEmpty()
		{
			// Always false, even though no component is ever stored.
			return false;
		}

		public virtual void IBlameStack_removeComponent(string component)
		{
		}

		public virtual void IBlameStack_tearDown()
		{
		}

		public virtual void addMapComponent(com.melsabex.introscope.agent.blame.IStackType type, string component)
		{
		}

		public virtual void addMapComponent(com.melsabex.introscope.agent.blame.IStackType type, string component, string paramName, string paramVal)
		{
		}

		public virtual void addMapComponent(com.melsabex.introscope.agent.blame.IStackType type, string component, HashMapGlue @params)
		{
		}

		public virtual void addRootParameter(string key, string value)
		{
		}

		public virtual void endBoundaryPopped(string component)
		{
		}

		public virtual void frontBoundaryPopped(string component)
		{
		}

		public virtual string[] getDefaultBackendData()
		{
			return null;
		}

		public virtual BlameStackSnapshot getDefaultBackendSnapshot()
		{
			return null;
		}

		public virtual bool getHeadFilteringStatus()
		{
			return false;
		}

		public virtual bool hasFrontBoundary()
		{
			return false;
		}

		public virtual bool noteBoundaryError()
		{
			return false;
		}

		public virtual void popMapComponent(com.melsabex.introscope.agent.blame.IStackType stackType, string component)
		{
		}

		public virtual void removeMapComponent(com.melsabex.introscope.agent.blame.IStackType type, string component)
		{
		}

		public virtual void setDefaultBackendComponent(string componentToReplace, string backendComponent)
		{
		}

		public virtual void setEndBoundary(string component)
		{
		}

		public virtual void setFrontBoundary(string component)
		{
		}

		public virtual bool shouldCurrentTraceBePropagated()
		{
			return false;
		}

		public virtual void dump(StreamWriter @out)
		{
			// Prints the node count first, then one line per leaf showing its path from the root,
			// then the size of the repository set that addReps fills.
			ListGlue leaves = new ArrayListGlue();
			// number of elements in array
			int TOTAL_TRAVERSED_ELEMENTS = 0;

			// The array has three slots, but findAllLeaves only increments index 0, the index
			// named by TOTAL_TRAVERSED_ELEMENTS.
			long[] counters = new long[3];

			findAllLeaves(root, leaves, counters);

			@out.WriteLine("[total number of element =" + counters[TOTAL_TRAVERSED_ELEMENTS] + "]");

			// Reused for every leaf. The inner pop loop empties it before the next leaf is
			// processed.
			StackGlue dumpStack = new StackGlue();
			SetGlue repositories = new HashSetGlue();

			// now extract the trail of strings for the leaves
			IteratorGlue leafIterator = leaves.iterator();
			while (leafIterator.hasNext())
			{
				ITransactionElement leaf = (ITransactionElement) leafIterator.next();
				// Pushing the leaf and then each parent in turn puts the top of the path on top of
				// the stack, so popping prints the path root first. The climb stops at a node with
				// a null parent.
				while (leaf != null)
				{
					dumpStack.push(leaf);
					leaf = leaf.getParent();
				}
				int depth = 0;
				while (!dumpStack.isEmpty())
				{
					leaf = (ITransactionElement) dumpStack.pop();
					++depth;
					// printNodeString prints nothing in this class, so the base dump writes only
					// the arrows, the touched flags and the totals.
					printNodeString(@out, leaf);
					addReps(repositories, leaf);
					// Depth 2 is the second element of the path, just below its top. Example: for
					// the path Root->A->B the line is Root, "->", A with its touched flag, "->",
					// B, then a newline.
					if (depth == 2)
					{
						@out.Write("[touched=" + leaf.wasTouchedSinceLastReadTime() + "]");
					}
					if (!dumpStack.isEmpty())
					{
						@out.Write("->");
					}
					else
					{
						@out.WriteLine("");
					}
				}
			}

			// addReps adds nothing in this class, so this line reports 0 unless a subclass
			// overrides it.
			@out.WriteLine("[total number of repositories =" + repositories.size() + "]");
		}

		/// <summary>
		/// this method traverses the tree depth first, adding the leaf nodes to the repository list and
		/// counting the visited nodes in the first counter
		/// </summary>
		/// <param name="cursor"> the starting point in the tree </param>
		/// <param name="repository"> the list where all leaf nodes will be pushed </param>
		/// <param name="counters"> array of longs that contains counters of nodes </param>
		protected internal virtual void findAllLeaves(ITransactionElement cursor, ListGlue repository, long[] counters)
		{
			// Iterative depth-first walk. Every popped node is counted, and a node whose child
			// iterator is null or empty becomes a leaf. Example: a root with children A and B,
			// where A has child C, counts 4 nodes and yields the leaves B then C, because children
			// pushed in order are popped in reverse.
			StackGlue stack = new StackGlue();
			stack.push(cursor);
			while (!stack.isEmpty())
			{
				ITransactionElement node = (ITransactionElement) stack.pop();
				counters[0]++;

				IteratorGlue children = node.iterateChildren();
				if (children != null && children.hasNext())
				{
					while (children.hasNext())
					{
						stack.push((ITransactionElement) children.next());
					}
				}
				else
				{
					repository.add(node);
				}
			}
		}

		protected internal virtual void printNodeDepth(StreamWriter @out, ITransactionElement leaf)
		{
		}

		/// <summary>
		/// this method can be used to output depth related information in the dump methods
		/// </summary>
		/// <param name="out"> the writer where this method prints information </param>
		/// <param name="leaf"> the node of the tree that is about to be dumped </param>
		protected internal virtual void printNodeString(StreamWriter @out, ITransactionElement leaf)
		{
		}

		/// <summary>
		/// Empty hook, so the set in dump stays empty unless a subclass overrides this method.
		/// </summary>
		protected internal virtual void addReps(SetGlue reps, ITransactionElement leaf)
		{
		}

		public virtual IAgent getAgent()
		{
			// This null is the agent that every listener callback receives.
			return null;
		}

		private void abortTransaction(IStackElement data)
		{
			// Used where only a thread abort is known. It forwards with a null exception.
			abortTransaction(null, data);
		}

		/// <seealso cref= com.melsabex.introscope.agent.trace.ITransactionStructure#abortTransaction() </seealso>
		public virtual void abortTransaction(Exception th, IStackElement data)
		{
			// Both arguments are ignored here, and the abort goes to the static
			// VirtualStack.abortTransaction(). An override that does not call the base method
			// skips this call.
			com.melsabex.introscope.agent.blame.VirtualStack.abortTransaction();
		}
	}

}
