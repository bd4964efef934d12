/*
 * Extends Queue with an optional cap on its size: enqueue refuses items once size() reaches fLimit
 * and counts each refusal. A debugging feature keyed by kLimitingQueueLogDrops turns on periodic
 * info messages about the running drop total, sent through the module feedback channel. Every
 * public method shown locks the queue object, and logDrop runs only inside enqueue's lock.
 */
using System;
using System.Collections.Generic;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.feedback;


namespace com.melsabex.util.adt
{
	public class LimitingQueue:Queue
	{
        //*** Debugging Features
        public const string kLimitingQueueLogDrops = "com.melsabex.util.adt.LimitingQueue.log.drops";

        private bool fHasLimit;
        private int fLimit;

        private int fDropCount;

        private bool fLogDropsEnabled;
        private int fLogDropsInterval;
        private string fLogDropsMessage;

        private const int kDefaultLogDropInterval = 250;

        public LimitingQueue(string name, IModuleFeedbackChannel feedback) :
		base(name, feedback)
		{
			fHasLimit = false;
			fLimit = 0;

			fDropCount = 0;
            fLogDropsEnabled = false;
        }
		
		public virtual void setLimit(int newLimit)
		{
			lock (this) {
				// Zero turns the limit off. Any other value, negative included, turns it on.
				if (newLimit == 0) {
					fHasLimit = false;
					fLimit = 0;
				}
				else {
					fHasLimit = true;
					fLimit = newLimit;
				}
			}
		}

        public override bool enqueue(object data)
        {
            lock (this)
            {
                bool returnValue = false;

                if (fHasLimit)
                {
                    // Example: with a limit of 2 and two items queued, a third enqueue is dropped.
                    // fDropCount becomes 1 and false is returned without reaching the base queue.
                    if (size() >= fLimit)
                    {
                        //Limit reached
                        fDropCount += 1;

                        if (fLogDropsEnabled)
                        {
                            logDrop();
                        }

                        returnValue = false;
                    }
                    else
                    {
                        returnValue = base.enqueue(data);
                    }
                }
                else
                {
                    returnValue = base.enqueue(data);
                }

                return returnValue;
            }
        }

        //*** Debugging Support
        public override void setDebuggingFeature(string whichFeature, string logMessage, object parameter)
        {
            lock (this)
            {
                // A parameter that is not an IntegerGlue fails at the cast before any field
                // changes, and the exception is swallowed here.
                try
                {
                    if (whichFeature.Equals(kLimitingQueueLogDrops))
                    {
                        setLogDrops(logMessage, parameter);
                    }
                    else
                    {
                        base.setDebuggingFeature(whichFeature, logMessage, parameter);
                    }


                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        private void setLogDrops(string message, object parameter)
        {
            // Taking the lock again is allowed because .NET monitors are reentrant for the thread
            // that already holds the lock from setDebuggingFeature.
            lock (this)
            {
                int interval = ((IntegerGlue)parameter).intValue() ;

                fLogDropsEnabled = true;

                if (message == null)
                {
                    fLogDropsMessage = "drop total: ";
                }
                else
                {
                    fLogDropsMessage = message;
                }

                // Zero falls back to 250, which also keeps the modulo in logDrop from dividing by
                // zero.
                if (interval == 0)
                {
                    fLogDropsInterval = kDefaultLogDropInterval;
                }
                else
                {
                    fLogDropsInterval = interval;
                }

                getModuleFeedback().info(getName() + " configured " + fLogDropsMessage + " to " + fLogDropsInterval.ToString());
            }
        }

        private void logDrop()
        {
            int drop = fDropCount ;
            // With an interval of 250, messages appear at totals of 250, 500 and so on. Drops made
            // before logging was enabled still count toward these multiples.
            if (drop % fLogDropsInterval == 0)
            {
                getModuleFeedback().info(getName() + " " + fLogDropsMessage + " " + drop.ToString());
            }
        }
    }
}
