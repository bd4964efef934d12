/*
 * Serializes and deserializes a tree of BoundaryOnlyTransactionData nodes as a flat depth-first
 * stream, walking it without recursion so deep trees cannot exhaust the call stack. writeInternal
 * walks the tree with an explicit stack and calls writeSelf for each node. writeSelf writes the
 * resource, the parameter pairs and the child count, then hands back the children to push.
 * readInternal mirrors that walk: realizeSelf reads one node's header and allocates its child
 * array, and TTCalledComponentData holders record which child slot is filled next. Both walks must
 * visit nodes in the same pre-order, because the stream marks node boundaries only through those
 * counts.
 */
using System;

using DataInput = com.melsabex.dotnetglue.java.io.DataInputGlue;
using DataOutput = com.melsabex.dotnetglue.java.io.DataOutputGlue;
using Object = System.Object;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.introscope.spec.server.transactiontrace
{
    /// <summary>
    /// <code>BoundaryOnlyTransactionData</code> represents an introscope boundary trace as reported by the java side agent and written using java serialization.
    /// </summary>
    /// <seealso cref="TransactionComponentData">
    /// </seealso>
    public class BoundaryOnlyTransactionData : TransactionComponentData
    {
        private const long serialVersionUID = -8762718901468459490L;

        /// <summary>
        /// Resource name given to a parent node built from an array of bundled traces, which become
        /// its children.
        /// </summary>
        private const String kBatchHeaderResourceName = "BundledTrace";

        public BoundaryOnlyTransactionData()
        {
        }

        /// <summary>
        /// Wraps several traces under one parent whose resource is kBatchHeaderResourceName; the
        /// given array becomes its sub-node array.
        /// </summary>
        public BoundaryOnlyTransactionData(BoundaryOnlyTransactionData[] bundledTransactions, HashMapGlue parms) 
            : this(kBatchHeaderResourceName, parms, bundledTransactions)
        {
        }

        public BoundaryOnlyTransactionData(String resource, HashMapGlue parms, BoundaryOnlyTransactionData[] calledComponents) : base(resource, parms, calledComponents)
        {
            pruneNullValues();
        }
        /// <summary>
        /// Replaces a null sub-node array with an empty one, so the node reads as a leaf with zero
        /// children. The empty array's runtime type is BoundaryOnlyTransactionData[], so a later
        /// cast back to that array type succeeds.
        /// </summary>
        private void pruneNullValues()
        {
            if (getSubNodes() == null)
            {
                TransactionComponentData[] tmp = new BoundaryOnlyTransactionData[0];
                setSubNodes(tmp);
            }
        }

        public virtual void setParameters(HashMapGlue param)
        {
            base.setParameters(param);
        }

        public override void writeExternal(ObjectOutputGlue @out)
        {
            writeInternal(@out);
        }

        public override void readExternal(ObjectInputGlue @in)
        {
            readInternal(@in);
        }

        public override void writeInternal(DataOutputGlue @out)
        {
            // Avoid recursion - iterative depth-first.
            LinkedListGlue workQueue = new LinkedListGlue();
            workQueue.addLast(this);
            do
            {
                BoundaryOnlyTransactionData cur;
                cur = (BoundaryOnlyTransactionData) workQueue.removeLast();
                BoundaryOnlyTransactionData[] subcomponents = writeSelf(cur, @out);
                // Children are pushed last-to-first so child 0 is popped next, giving pre-order:
                // for A with children B and C, where B has child D, the output order is A, B, D,
                // C.
                for (int i = subcomponents.Length - 1; i >= 0; i--)
                {
                    workQueue.addLast(subcomponents[i]);
                }
            }
            while (!workQueue.isEmpty());
        }
        /// <summary>
        /// A popped node has its header read and is replaced by a holder over its new child array;
        /// a popped holder creates the next child. For A with two children: A's header gives count
        /// 2 and holder(A,0). Popping the holder creates B and pushes the holder then B. B's header
        /// gives count 0, so holder(B) is dropped on its pop. holder(A) then creates C.
        /// </summary>
        protected internal virtual void readInternal(DataInputGlue @in)
        {
            // use the same iterative approach to avoid recursion.
            // this does work because the serialization form of
            // the data is exactly the same as depth-first order.
            LinkedListGlue workQueue = new LinkedListGlue();
            workQueue.addLast(this);
            do
            {
                Object cur = workQueue.removeLast();
                if (cur is TTCalledComponentData)
                {
                    TTCalledComponentData holder = (TTCalledComponentData)cur;
                    // fNextIndex is read and then advanced, so each pop of a holder fills exactly
                    // one slot. Once the index reaches the array length the holder is not pushed
                    // back, which ends that node.
                    int next = holder.fNextIndex++;
                    TransactionComponentData[] gd = holder.fCalledComponents;
                    if (next < gd.Length)
                    {
                        BoundaryOnlyTransactionData child = new BoundaryOnlyTransactionData();
                        gd[next] = child;
                        // The holder goes under the child, so the child's entire subtree is read
                        // before the next sibling slot, matching the writer's order.
                        workQueue.addLast(holder);
                        workQueue.addLast(child);
                    }
                }
                else if (cur is BoundaryOnlyTransactionData)
                {
                    BoundaryOnlyTransactionData child = (BoundaryOnlyTransactionData)cur;
                    // A fresh holder starts at index 0 over the array realizeSelf just allocated;
                    // for a leaf that array is empty and the holder is dropped on its next pop.
                    TTCalledComponentData holder = new TTCalledComponentData();
                    holder.fCalledComponents = realizeSelf(child, @in);
                    workQueue.addLast(holder);
                }
            }
            while (!workQueue.isEmpty());
        }

        /// <summary>
        /// Writes one node as the resource, the parameter count, each key and value, then the
        /// sub-node count, using writeUTF strings and writeInt integers, and returns the sub-nodes
        /// for the caller to push. The cast needs the sub-node array's runtime type to be
        /// BoundaryOnlyTransactionData[], otherwise it throws InvalidCastException.
        /// </summary>
        public virtual BoundaryOnlyTransactionData[] writeSelf(BoundaryOnlyTransactionData data, DataOutputGlue @out)
        {
            @out.writeUTF(data.getResource());
            @out.writeInt(data.getParameters().size());
            IteratorGlue itter = data.getParameters().entrySet().iterator();
            while (itter.hasNext())
            {
                MapEntryGlue entry = (MapEntryGlue)itter.next();
                @out.writeUTF((String)entry.getKey());
                // write empty instead of null for now
                if (entry.getValue() != null)
                {
                    @out.writeUTF(clampString4WriteUTF((String)entry.getValue()));
                }
                else
                {
                    @out.writeUTF("");
                }
            }
            @out.writeInt(data.getSubNodeCount());
            if (data.getSubNodeCount() == 0)
            {
                return new BoundaryOnlyTransactionData[0];
            }
            else
            {
                return ((BoundaryOnlyTransactionData[])data.getSubNodes());
            }
        }

        /// <summary>
        /// To avoid the problem where we don't know how much memory to allocate if the full string is too long
        /// we clamp the string to the maximum allowed at 16k bytes
        /// See <a href="http://java.sun.com/j2se/1.5.0/docs/api/java/io/DataOutput.html#writeUTF(java.lang.String)"> sun documentation </a>
        /// to understand the limitations
        /// </summary>   
        private static String clampString4WriteUTF(String str)
        {
            // The limit counts UTF-16 chars, not bytes. writeUTF encodes each char in at most
            // three bytes, so 16000 chars take at most 48000 bytes, under writeUTF's 65535-byte
            // limit.
            if (str.Length > kUTFStringMaxSize)
            {
                return (str.Substring(0, kUTFStringMaxSize));
            }
            return (str);
        }
        private static int kUTFStringMaxSize = 16000;

        /// <summary>
        /// Read-time bookkeeping for one node: the child array to fill and the index of the next
        /// slot to create.
        /// </summary>
        protected internal class TTCalledComponentData
        {
            public BoundaryOnlyTransactionData[] fCalledComponents;
            public int fNextIndex;
        }

        /// <summary>
        /// Reads one node's header into self in the same field order writeSelf writes it, and
        /// returns the allocated, still-empty child array that readInternal fills. Negative counts
        /// are rejected with InvalidDataException before anything is allocated.
        /// </summary>
        protected internal virtual BoundaryOnlyTransactionData[] realizeSelf(BoundaryOnlyTransactionData self, DataInputGlue @in)
        {
            self.setResource(com.melsabex.util.adt.CanonicalObjectPool.getCanonicalString(@in.readUTF()));
            int paramSize = @in.readInt();
            if (paramSize < 0)
            {
                throw new System.IO.InvalidDataException("Invalid parameter count: " + paramSize);
            }
            // With no parameters the shared kNoParameters map is set and the loop below does not
            // run, so nothing is put into it.
            if (paramSize == 0)
            {
                self.setParameters(kNoParameters);
            }
            else
            {
                // The map is presized to the count just read from the stream.
                self.setParameters(new HashMapGlue(paramSize));
            }
            int i;
            for (i = 0; i < paramSize; i++)
            {
                String key;
                String value;
                key = com.melsabex.util.adt.CanonicalObjectPool.getCanonicalString(@in.readUTF());
                value = com.melsabex.util.adt.CanonicalObjectPool.getCanonicalString(@in.readUTF());
                (self.getParameters()).put(key, value);
            }
            int cn = @in.readInt();
            if (cn < 0)
            {
                throw new System.IO.InvalidDataException("Invalid sub node count: " + cn);
            }
            if (cn == 0)
            {
                self.setSubNodes(new BoundaryOnlyTransactionData[0]);
            }
            else
            {
                self.setSubNodes(new BoundaryOnlyTransactionData[cn]);
            }
            return ((BoundaryOnlyTransactionData[]) self.getSubNodes());
        }
    }
}
