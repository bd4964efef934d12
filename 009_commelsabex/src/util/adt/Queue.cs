/*
 * Named FIFO queue built as a singly linked list from fHead to fTail. Dequeued nodes go onto a
 * free list so later enqueues can reuse them. Structural methods lock the instance, while size and
 * isEmpty read the volatile count without locking. Growth and shrink logging is switched on
 * through setDebuggingFeature and reports to the feedback channel when the size lands on a
 * multiple of the configured interval.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.feedback;
using System;
using System.Collections.Generic;

namespace com.melsabex.util.adt{
	public class Queue
	{
		/// <summary>
		/// Feature names accepted by setDebuggingFeature; any other name is ignored.
		/// </summary>
		public const string kQueueLogGrowth = "com.melsabex.util.adt.Queue.log.growth";
		public const string kQueueLogShrink = "com.melsabex.util.adt.Queue.log.shrink";


		private  sealed class QueueNode
		{
			public object fData;
			public QueueNode fNext;
			
			public QueueNode(object data)
			{
				fData = data;
			}
		}
		
		
		private IModuleFeedbackChannel fFeedback;
		
		private QueueNode fHead;									// head of the queue linked list
		private QueueNode fTail;									// tail of the queue linked list
				// queue stats
		private volatile int fSize;											// number of elements in queue	   
		
		private string fName;
		
		/// <summary>
		/// Stack of spare nodes, linked through fNext, filled by dequeue and dequeueToBuffer and
		/// drained by enqueue.
		/// </summary>
		private QueueNode fFree;									// free nodes

		private const int kDefaultLogGrowthInterval = 250;
		private const int kDefaultLogShrinkInterval = 250;
		
		private bool fLogGrowthEnabled = false;
		private int fLogGrowthInterval;
		private string fLogGrowthMessage;
		private int fLogGrowthLastReportedSize;
		private bool fLogShrinkEnabled = false;
		private int fLogShrinkInterval;
		private string fLogShrinkMessage;
		private int fLogShrinkLastReportedSize;

		
		// constructor
		
		public Queue(String name, IModuleFeedbackChannel feedback)
		{
			this.fName = name;
			this.fFeedback = feedback;
			this.fLogGrowthEnabled = false;
			this.fLogShrinkEnabled = false;
		}

        public virtual IModuleFeedbackChannel getModuleFeedback()
        {
			return fFeedback;
		}
		
		public virtual string getName()
		{
			return fName;
		}
		
		public virtual bool enqueue(object data)
		{
			lock(this){
				QueueNode node = null;

				// A pooled node is reused when one exists; its fNext is reset because it still
				// points at the next spare node.
				if (fFree != null)
				{
					node = fFree;
					fFree = fFree.fNext;
					node.fNext = null;
				}
				else
				{
					node = new QueueNode(data);
				}

				node.fData = data;
				if (fTail != null)
				{
					fTail.fNext = node;
				}
				fTail = node;
				fSize++;
				if (fHead == null)
				{
					fHead = node;
				}
				if (fLogGrowthEnabled)
				{
					logGrowth();
				}
				return true;
			}
		}
		
		/// <summary>
		/// Returns null both for an empty queue and for a stored null item. The old head's data is
		/// cleared before the node joins the free list, so the pool keeps no dequeued items alive.
		/// </summary>
		public virtual object dequeue(){
			lock (this){
				if (fHead == null)
				{
					return null;
				}
				object retval = fHead.fData;
				fHead.fData = null;
				QueueNode node = fHead;
				fHead = fHead.fNext;
				node.fNext = fFree;
				fFree = node;
				fSize--;
				// Removing the last node must also clear fTail, or the next enqueue would link
				// onto a detached node.
				if (fHead == null)
				{
					fTail = null;
				}
				if (fLogShrinkEnabled)
				{
					logShrink();
				}
				return retval;
			}
		}
		
		/// <summary>
		/// Fills result from the front of the queue until either runs out. With a 5-slot buffer and
		/// 3 queued items, slots 0 to 2 get the items and slots 3 and 4 are set to null. If the
		/// buffer fills first, fTail stays because nodes remain.
		/// </summary>
		public virtual void dequeueToBuffer(Object[] result){
			lock (this){
				int i = 0;
				for (; i < result.Length && fHead != null; ++i)
				{
					result[i] = fHead.fData;
					fHead.fData = null;
					QueueNode node = fHead;
					fHead = fHead.fNext;
					node.fNext = fFree;
					fFree = node;
					fSize--;
				}
				if (fHead == null)
				{
					fTail = null;
					if (i < result.Length)
					{
						System.Array.Clear((System.Array) result, i, result.Length - i);
					}
				}
			}
		}
		/// <summary>
		/// Drains the whole queue into a new array of fSize elements typed like candidateArray, so
		/// items must be assignable to that type. Drained nodes are unlinked and cleared but not
		/// pooled.
		/// </summary>
		public virtual Object[] dequeueToArray(Object[] candidateArray)
		{
			lock(this)
			{
				Object[] result = (Object[]) System.Array.CreateInstance(candidateArray.GetType().GetElementType(), fSize);
				
				int i = 0;
				QueueNode temp = fHead;
				QueueNode prev = fHead;
				while (temp != null)
				{
					prev = temp;
					temp = temp.fNext;
					result[i++] = prev.fData;
					prev.fNext = null;
					prev.fData = null;
				}
				
				fHead = null;
				fTail = null;
				fSize = 0;
				
				return result;
			}
		}
		public virtual Object peek()
		{
			lock(this)
			{
				if (fHead != null)
				{
					return fHead.fData;
				}
				return null;
			}
		}
		
		/// <summary>
		/// Reads the volatile count without the lock, so the answer may already be stale when used.
		/// </summary>
		public virtual bool isEmpty()
		{
			return fSize == 0;
		}
		
		public virtual int size()
		{
			return fSize;
		}
		
		public virtual void removeAllElements()
		{
			lock (this){
				QueueNode temp = fHead;
				while (temp != null)
				{
					fHead = temp;
					temp = temp.fNext;
					fHead.fNext = null;
					fHead.fData = null;
				}
				fHead = null;
				fTail = null;
				fSize = 0;
			}
		}
		/// <summary>
		/// Copies items in queue order without removing them; targetArray needs at least size()
		/// slots.
		/// </summary>
		public virtual void copyInto(Object[] targetArray)
		{
			lock(this) {
				int ndx = 0;
				for (QueueNode node = fHead; node != null; node = node.fNext) {
					targetArray[ndx++] = node.fData;
				}
			}
		}
		
		/// <summary>
		/// Any exception while configuring, such as a parameter that isn't an IntegerGlue, is
		/// caught and the call returns quietly.
		/// </summary>
		public virtual void setDebuggingFeature(String whichFeature, String logMessage, Object parameter)
		{
			lock(this){
				try {
					if (whichFeature.Equals(kQueueLogGrowth))
					{
						setLogGrowth(logMessage, parameter);
					}
					else if (whichFeature.Equals(kQueueLogShrink))
					{
						setLogShrink(logMessage, parameter);
					}
				}
				catch (Exception)
				{
				}
			}
		}
		
		private void setLogGrowth(String message, Object parameter){
			lock(this){
				int logInterval = ((IntegerGlue)parameter).intValue();
				this.fLogGrowthEnabled = true;
				if (message == null)
					this.fLogGrowthMessage = "growth interval: ";
				else
					this.fLogGrowthMessage = message;
				if (logInterval == 0)
					this.fLogGrowthInterval = kDefaultLogGrowthInterval;
				else
					this.fLogGrowthInterval = logInterval;
				getModuleFeedback().info(this.getName() + " configured " +
												this.fLogGrowthMessage + " to " +
												this.fLogGrowthInterval);
			}
		}
				
		private void setLogShrink(String message, Object parameter)
		{
			lock(this){
				int logInterval = ((IntegerGlue)parameter).intValue();
				this.fLogShrinkEnabled = true;
				if (message == null)
					this.fLogShrinkMessage = "shrink interval: ";
				else
					this.fLogShrinkMessage = message;
				if (logInterval == 0)
					this.fLogShrinkInterval = kDefaultLogShrinkInterval;
				else
					this.fLogShrinkInterval = logInterval;
				getModuleFeedback().info(this.getName() + " configured " +
											this.fLogShrinkMessage + " to " +
											this.fLogShrinkInterval);
			}
		}
			
		
		/// <summary>
		/// Runs inside enqueue's lock. With interval 250, reaching size 250 logs and records 250;
		/// dropping to 249 and climbing back to 250 logs nothing, since the size equals the last
		/// reported one.
		/// </summary>
		private void logGrowth()
		{
			int currentSize = this.size();
			if ( (currentSize % this.fLogGrowthInterval == 0) &&
						   (currentSize != this.fLogGrowthLastReportedSize) )
			{
				this.fLogGrowthLastReportedSize = currentSize;
				getModuleFeedback().info(this.getName() + " "
										+ this.fLogGrowthMessage + " "
										+ currentSize);
			} 
		}
		/// <summary>
		/// Same rule as logGrowth for shrinking. Reaching 0 also resets the growth marker so a
		/// later climb is logged again, but only while shrink logging is enabled.
		/// </summary>
		private void logShrink()
		{
			
			int currentSize = this.size();
			if ( (currentSize % this.fLogShrinkInterval == 0) &&
						   (currentSize != this.fLogShrinkLastReportedSize) )
			{
				this.fLogShrinkLastReportedSize = currentSize;
				getModuleFeedback().info(this.getName() + " "
										+ this.fLogShrinkMessage + " "
										+ currentSize);
			} 
			
			// keep this up-to-date for growth message interval
			if (currentSize == 0)
				this.fLogGrowthLastReportedSize = 0;
		}
	}
}
