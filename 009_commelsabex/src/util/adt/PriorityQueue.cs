using System;

namespace com.melsabex.util.adt
{
    /// <summary>Simple PriorityQueue class.</summary>
    public class PriorityQueue
  {
    /// <summary> Constructs a <code>PriorityQueue</code> using the specified comparer for ordering.
    /// 
    /// Items inserted into the queue are not copied.
    /// 
    /// <p>Notes:
    /// <ul>
    /// <li>
    /// The same object may be inserted multiple times so long
    /// as the value does not occur in two queue positions
    /// at the same time.  It is not checked for duplicate
    /// entries.  The collection may grow as entries are added.
    /// </li>
    /// <li>
    /// Each user-defined comparer instance is associated with a particular queue (because
    /// the objects being compared may be objects contained by the queue).  IComparer
    /// instances that are shared among different queues may not work properly.
    /// </li>
    /// </ul>
    /// 
    /// </summary>
    /// <param name="comparer">Comparer for establishing queue order.
    /// 
    /// </param>
    public PriorityQueue(IComparer comparer) : this(comparer, 0)
    {
		
    }
	
    /// <summary> Constructs a <code>PriorityQueue</code> with the specified initial size.
    /// 
    /// <p>This is provided as an optimization so that storage doesn't need to
    /// be allocated until it is known to be necessary (it will grow as necessary).  Items
    /// inserted into the queue are not copied.
    /// 
    /// </summary>
    /// <param name="comparer">Comparer for establishing queue order.
    /// </param>
    /// <param name="initialSize">the initial capacity of the queue.</param>
    public PriorityQueue(IComparer comparer, int initialSize)
    {
      fComparer = comparer;
      // Slot 0 is never used. The heap is 1-based, so the children of i are 2i and 2i+1, and the
      // parent is i/2.
      fQueue = new System.Object[initialSize + 2];
      fNumObjects = 0;
    }
	
    /// <summary> Inserts the specified object into the queue.
    /// 
    /// The object is placed into the queue in the proper position based on the 
    /// priority queues sorting rules.  If no rules were defined for this queue, insertions into
    /// it will fail.
    /// 
    /// </summary>
    /// <param name="obj">Object to be inserted in the queue.</param>
    virtual public void  insert(System.Object obj)
    {
      fNumObjects++;
      // The array grows while one spare slot is still left. balanceDown reads index 2i+1, and that
      // slot must exist and be null past the end.
      if (fNumObjects == (fQueue.Length - 1))
      {
        System.Object[] tmparr = new System.Object[fQueue.Length + kAllocationIncrement];
        System.Array.Copy((System.Array) fQueue, 0, (System.Array) tmparr, 0, fQueue.Length);
        fQueue = tmparr;
      }
      // The new object goes in as the last leaf and then sifts up by the comparer's lessThan
      // ordering.
      fQueue[fNumObjects] = obj;
      balanceUp(fNumObjects);
    }


    /// <summary> Removes the specified object from the queue if it is present.
    /// 
    /// This is a fairly expensive operation, both in whether the object is present as well as
    /// in removing it.
    /// 
    /// </summary>
    /// <param name="obj">Object to be removed from the queue.  Since the <code>IComparer</code> interface
    /// only specifies methods to describe an ordering (but says nothing about
    /// equality), the "equality" methods are used to determine whether an
    /// object is being removed (as opposed to an object that's just as good).
    /// 
    /// </param>
    /// <returns> true if the object was found and removed from the queue, false if not. 
    /// </returns>
    /// <seealso cref="IComparer.equalTo">
    /// </seealso>
    /// <seealso cref="IComparer.lessThan">
    /// </seealso>
    public virtual bool remove(System.Object obj)
    {
      int i;
      bool found = false;
      // The search is linear, using the comparer's equalTo rather than Equals.
      for (i = 1; i <= fNumObjects; i++)
      {
        if (fComparer.equalTo(fQueue[i], obj))
        {
          found = true;
          break;
        }
      }
      
      // if not found, return false
      if (!found)
        return false;
      
      // here if found
      // if removing a leaf return
      if (i == fNumObjects)
      {
        fQueue[fNumObjects] = null;
        fNumObjects--;
        return true;
      }
      
      // move leaf into open hole
      fQueue[i] = fQueue[fNumObjects];
      fQueue[fNumObjects] = null;
      fNumObjects--;
      
      // do balance up or down
      if (fComparer.lessThan(obj, fQueue[i]))
      {
        // balance down
        balanceDown(i);
      }
      else
      {
        // balance up
        balanceUp(i);
      }
      return true;
    }


    /// <summary> Returns true if the queue has an object that equals the
    /// potential object.
    /// 
    /// </summary>
    /// <param name="potential">Object to check if it is equal to object on queue.
    /// 
    /// </param>
    /// <returns> True if object is in queue.
    /// </returns>
    virtual public bool contains(System.Object potential)
    {
      if (potential == null)
      {
        return false;
      }

      for (int i = 1; i <= fNumObjects; i++)
      {
        // contains uses Equals, whereas remove uses the comparer's equalTo, so the two methods can
        // disagree on membership.
        if (fQueue[i] != null && potential.Equals(fQueue[i]))
        {
          return true;
        }
      }

      return false;
    }


    /// <summary> Removes and returns highest priority object from the queue.
    ///
    /// </summary>
    /// <returns> Highest priority object.
    /// </returns>
    virtual public System.Object dequeue()
    {
      if (isEmpty())
        return null;
      // The root at index 1 is the smallest element according to lessThan.
      System.Object result = fQueue[1];
      
      // move the last leaf to the top
      fQueue[1] = fQueue[fNumObjects];
      fQueue[fNumObjects] = null;
      fNumObjects--;
      
      // balance down and return the root
      balanceDown(1);
      return result;
    }


    /// <summary> Reshuffle queue after modifying root object.
    /// 
    /// </summary>
    /// <remarks> This is intended to provide efficiency when modifying the root object
    /// of the queue.  I.e. it allows items to be removed and altered without
    /// having to remove and re-insert them.  The client should call this method
    /// after updating the root.
    /// 
    /// </remarks>
    virtual public void  rebalance()
    {
      balanceDown(1);
    }


    /// <summary> Returns true if the queue is empty.
    /// 
    /// </summary>
    /// <returns> True if empty.
    /// </returns>
    virtual public bool isEmpty()
    {
      return fNumObjects == 0;
    }


    /// <summary> Returns the number of objects on the queue.
    /// 
    /// </summary>
    /// <returns> Number of objects on queue.
    /// </returns>
    virtual public int getSize()
    {
      return fNumObjects;
    }


    /// <summary> Returns a reference to the first element on queue but does not remove
    /// it.
    /// 
    /// Note that this method just returns the reference to the highest priority
    /// object stored by the queue.
    /// </summary>
    /// <returns> the highest priority object
    /// </returns>
    virtual public object peek()
    {
      if (!isEmpty())
      {
        return fQueue[1];
      }

      return null;
    }


    /// <summary>Converts the queue to an array</summary>
    /// <returns>an object array containing the elements in the queue
    /// </returns>
    virtual public System.Object[] toArray()
    {
      System.Object[] result = new System.Object[fNumObjects];
      // The copy starts at index 1 to skip the unused slot 0. The result is in heap order, not
      // sorted order.
      System.Array.Copy((System.Array) fQueue, 1, (System.Array) result, 0, fNumObjects);
      return result;
    }
    /// <summary>Converts the queue to an array</summary>
    /// <returns>an object array containing the elements in the queue
    /// </returns>
    virtual public System.Object[] toArray(System.Object[] typedCandidateArray)
    {
      // The result array has the element type of the given array, so a bad cast of any element
      // raises an exception.
      System.Object[] result = (System.Object[]) System.Array.CreateInstance(typedCandidateArray.GetType().GetElementType(), fNumObjects);
      System.Array.Copy((System.Array) fQueue, 1, (System.Array) result, 0, fNumObjects);
      return result;
    }
	
    private void  balanceUp(int location)
    {
      // if you are at the root return
      if (location == 1)
        return ;
      
      //swap with parent if this guy is higher priority
      if (fComparer.lessThan(fQueue[location], fQueue[location / 2]))
      {
        swap(location, location / 2);
        // recursively call balance up on this guy, no point in
        // having recursion call something thats in correct position.
        balanceUp(location / 2);
      }
    }

    private void  balanceDown(int location)
    {
      // if you are at bottom I have nothing to do
      if ((location * 2) > fNumObjects)
        return ;
      
      int higherPriorityChild;
      
      // decide if I have one child or two
      if (fQueue[(location * 2) + 1] == null || fComparer.lessThan(fQueue[location * 2], fQueue[(location * 2) + 1]))
      {
        higherPriorityChild = location * 2;
      }
      else
      {
        higherPriorityChild = (location * 2) + 1;
      }
      
      //if I have a higher priority child, swap
      if (fComparer.lessThan(fQueue[higherPriorityChild], fQueue[location]))
      {
        swap(higherPriorityChild, location);
        // recursively call balance down.  Although I have higher priority
        // than my children now, the original child may have lower priority
        // than their children.
        balanceDown(higherPriorityChild);
      }
    }
	
    private void  swap(int x, int y)
    {
      System.Object temp = fQueue[x];
      fQueue[x] = fQueue[y];
      fQueue[y] = temp;
    }
	
    private const int kAllocationIncrement = 5;
    private System.Object[] fQueue;
    private int fNumObjects;
    private IComparer fComparer;
  }
}
