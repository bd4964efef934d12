/*
 * Caches one ProbeInformation per probe and runtime class in a chained hash table.
 * getProbeInformation looks up without locking, and only on a miss locks the lookup, checks again
 * and asks the IProbeInformationCreator to build the entry, so each key is created once. Entries
 * are never removed, and the table grows by rehashing into a new array that is then published
 * through the volatile field.
 */
namespace com.melsabex.introscope.agent.trace
{
	
	internal sealed class ProbeLookup
	{
		internal ProbeLookup(IProbeInformationCreator creator)
		{
			fCreator = creator;
			fTable = new Entry[kDefaultInitialCapacity];
			fCount = 0;
		}
		
		public ProbeInformation getProbeInformation(int probeHashCode, System.String probeClassName, System.String probeMethodName, System.String probeMethodDescriptor, System.String runtimeFullClassName, System.Object sampleTracedObject, System.String tracerEncoding)
		{
			// The runtime class name is mixed into the caller's probe hash, so the same probe on
			// different runtime classes gets different keys.
			probeHashCode = 37 * probeHashCode + runtimeFullClassName.GetHashCode();
			ProbeInformation probeInfo = get_Renamed(probeHashCode, probeClassName, probeMethodName, probeMethodDescriptor, runtimeFullClassName, tracerEncoding);
			if (probeInfo == null)
			{
				lock (this)
				{
					// The second lookup inside the lock covers another thread having created and
					// stored the same key between the first lookup and taking the lock.
					probeInfo = get_Renamed(probeHashCode, probeClassName, probeMethodName, probeMethodDescriptor, runtimeFullClassName, tracerEncoding);
					if (probeInfo == null)
					{
						probeInfo = fCreator.IProbeInformationCreator_createProbeInformation(probeClassName, probeMethodName, probeMethodDescriptor, runtimeFullClassName, sampleTracedObject, tracerEncoding);
						put(probeHashCode, probeClassName, probeMethodName, probeMethodDescriptor, runtimeFullClassName, tracerEncoding, probeInfo);
					}
				}
			}
			return probeInfo;
		}
		
		private void  put(int probeHashCode, System.String probeClassName, System.String probeMethodName, System.String probeMethodDescriptor, System.String runtimeFullClassName, System.String tracerEncoding, ProbeInformation value_Renamed)
		{
			// Masking clears the sign bit so the index is never negative; for example a hash of -5
			// becomes 2147483643, which falls in bucket 93 of 95.
			int hash = (probeHashCode & 0x7FFFFFFF) % fTable.Length;
			Entry e = new Entry(probeHashCode, probeClassName, probeMethodName, probeMethodDescriptor, runtimeFullClassName, tracerEncoding, value_Renamed, fTable[hash]);
			fTable[hash] = e;
			fCount++;
			// With 95 buckets and a load factor of 0.75, the 72nd entry triggers a rehash into 191
			// buckets.
			if (fCount > fTable.Length * kLoadFactor)
			{
				rehash();
			}
		}
		
		private ProbeInformation get_Renamed(int probeHashCode, System.String probeClassName, System.String probeMethodName, System.String probeMethodDescriptor, System.String runtimeFullClassName, System.String tracerEncoding)
		{
			// The table is read once into a local, so the whole walk uses one array even if a
			// rehash replaces fTable meanwhile.
			Entry[] tab = fTable;
			int hash = (probeHashCode & 0x7FFFFFFF) % tab.Length;
			for (Entry e = tab[hash]; e != null; e = e.fNext)
			{
				if (e.keyEquals(probeHashCode, probeClassName, probeMethodName, probeMethodDescriptor, runtimeFullClassName, tracerEncoding))
				{
					return e.fValue;
				}
			}
			return null;
		}
		
		private void  rehash()
		{
			// Entries are copied rather than relinked, so chains in the old table stay unchanged
			// for readers still walking it without the lock.
			Entry[] newTable = new Entry[fTable.Length * 2 + 1];
			for (int j = 0; j < fTable.Length; j++)
			{
				Entry e = fTable[j];
				for (; e != null; e = e.fNext)
				{
					int i = (e.fProbeHashCode & 0x7FFFFFFF) % newTable.Length;
					Entry newEntry = newTable[i];
					Entry oldEntry = new Entry(e.fProbeHashCode, e.fProbeClassName, e.fProbeMethodName, e.fProbeMethodDescriptor, e.fRuntimeFullClassName, e.fTracerEncoding, e.fValue, newEntry);
					newTable[i] = oldEntry;
				}
			}
			fTable = newTable;
		}
		
		private sealed class Entry
		{
			internal Entry(int probeHashCode, System.String probeClassName, System.String probeMethodName, System.String probeMethodDescriptor, System.String runtimeFullClassName, System.String tracerEncoding, ProbeInformation value_Renamed, Entry next)
			{
				fProbeHashCode = probeHashCode;
				fProbeClassName = probeClassName;
				fProbeMethodName = probeMethodName;
				fProbeMethodDescriptor = probeMethodDescriptor;
				fRuntimeFullClassName = runtimeFullClassName;
				fTracerEncoding = tracerEncoding;
				fValue = value_Renamed;
				fNext = next;
			}
			
			public bool keyEquals(int probeHashCode, System.String probeClassName, System.String probeMethodName, System.String probeMethodDescriptor, System.String runtimeFullClassName, System.String tracerEncoding)
			{
				// Class name, method name, descriptor and encoding are compared by reference, so
				// only the same string instances match; the runtime class name is compared by
				// value.
				return fProbeHashCode == probeHashCode && (System.Object) fProbeClassName == (System.Object) probeClassName && (System.Object) fProbeMethodName == (System.Object) probeMethodName && (System.Object) fProbeMethodDescriptor == (System.Object) probeMethodDescriptor && (System.Object) fTracerEncoding == (System.Object) tracerEncoding && fRuntimeFullClassName.Equals(runtimeFullClassName);
			}
			
			
			public int fProbeHashCode;
			public System.String fProbeClassName;
			public System.String fProbeMethodName;
			public System.String fProbeMethodDescriptor;
			public System.String fRuntimeFullClassName;
			public System.String fTracerEncoding;
			
			public ProbeInformation fValue;
			
			public Entry fNext;
		}
		
		private const int kDefaultInitialCapacity = 95;
		private const float kLoadFactor = 0.75f;
		
		private IProbeInformationCreator fCreator;
		
		//don't constrain it to the actual number of probe classes. when the agent is
		// picked up
		//  by TIM, it adds more probe specifs - by specifying a bigger number we avoid
		// resizing
		// the hashmap
		private volatile ProbeLookup.Entry[] fTable;
		private int fCount;
	}
}
